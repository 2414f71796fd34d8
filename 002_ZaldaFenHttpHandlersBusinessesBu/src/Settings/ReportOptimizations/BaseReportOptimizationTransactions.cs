using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>
/// The ledger lines behind a figure of a report optimization: those of its reporting categories
/// from From to To, on the accounting basis of the report, of the employee or supplier of its row.
/// </summary>
abstract class BaseReportOptimizationTransactions : TransactionViewer
{
    [InheritedProtoMember(340)] public DateTime From;
    [InheritedProtoMember(341)] public DateTime To;
    [InheritedProtoMember(342)] public Guid? Employee;
    [InheritedProtoMember(343)] public Guid? Supplier;
    [InheritedProtoMember(344)] public AccountingBasis AccountingMethod;
    [InheritedProtoMember(345)] public Guid[] ReportingCategories;
    /// <summary>Of the lines with a tax code, only those of sales (Sales) or of purchases (Purchases).</summary>
    [InheritedProtoMember(346)] public bool Sales;
    [InheritedProtoMember(347)] public bool Purchases;
    [InheritedProtoMember(348)] public bool ReverseSigns;

    internal override string GetTitle() => string.Join(" — ", new[]
    {
        string.Join(", ", (ReportingCategories ?? []).Select(x => ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(x)?.Name)),
        From.ToLocalShortDisplayString(), To.ToLocalShortDisplayString(),
    }.Where(x => !string.IsNullOrWhiteSpace(x)));

    protected override bool ShowBaseAmount() => true;

    protected override bool MultipleByOne() => ReverseSigns;

    /// <summary>The ledger the report reads: on cash basis, invoices count when paid.</summary>
    protected GeneralLedgerTransaction[] GetLedger() => (AccountingMethod != AccountingBasis.Cash
        ? new GeneralLedger(FileID)
        : new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To).AutomaticallyMatchPurchaseInvoices().ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To))
        .Where(x => x.Date >= From && x.Date <= To)
        .Where(x => Employee == null || x.Employee?.Key == Employee)
        .Where(x => Supplier == null || x.Supplier?.Key == Supplier)
        .Where(x => !Sales || x.TaxCode == null || x.IsSale)
        .Where(x => !Purchases || x.TaxCode == null || !x.IsSale)
        .ToArray();

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() =>
        GetLedger().Where(x => (ReportingCategories ?? []).Any(y => x.ReportingCategory == y || x.ReportingCategoryReversed == y));

    /// <summary>The handler given, for the same figure.</summary>
    protected T Copy<T>(T handler) where T : BaseReportOptimizationTransactions
    {
        (handler.FileID, handler.Referrer, handler.From, handler.To, handler.Employee, handler.Supplier) = (FileID, ToUrl(), From, To, Employee, Supplier);
        (handler.AccountingMethod, handler.ReportingCategories, handler.Sales, handler.Purchases, handler.ReverseSigns) = (AccountingMethod, ReportingCategories, Sales, Purchases, ReverseSigns);
        return handler;
    }
}
