/*
 * Builds a report table of suppliers with purchase invoices still unpaid as of a chosen date,
 * showing how many there are and the total owed. GetRows reads the date and theme from the stored
 * report settings and takes general ledger transactions after automatic purchase invoice matching.
 * It keeps accounts payable lines dated on or before that date and sums balances per supplier.
 * Each row links to a per-supplier view, and the primary button opens a form to change the date.
 */
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using System.Linq.Expressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices;

[ProtoContract]
sealed class SupplierStatementsUnpaidInvoicesList : Table
{
    #region Table
    internal override string GetTitle() => Strings.SupplierStatementsUnpaidInvoices;

    /// <summary>
    /// Cell order in GetRows must match these five columns; the count and total columns are summed
    /// in the footer.
    /// </summary>
    protected override Column[] GetColumns() => [new("date") { Name = Strings.Date, Type = typeof(DateTime) }, new("code") { Name = Strings.Code, IsOptional = true, Type = typeof(int) }, new("supplier") { Name = Strings.Supplier, Type = typeof(String) },
        new("unpaidInvoices") { Name = Strings.UnpaidInvoices, Type = typeof(int), Sum = true }, new("total") { Name = Strings.Total, Type = typeof(Decimal), IsBold = true, Sum = true }];

    protected override TitleButton[] GetPrimaryButtons() => [new() { Name = Strings.SetDate, HttpHandler = new SupplierStatementsUnpaidInvoicesForm() { FileID = FileID, Key = Model.Object.GetGuidByType(typeof(TwoAccountsWebdotNet.Model.SupplierStatementsUnpaidInvoices)) } }];

    protected override IEnumerable<Row> GetRows()
    {
        var date = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.SupplierStatementsUnpaidInvoices>().GetDate();
        var theme = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.SupplierStatementsUnpaidInvoices>().Theme;
        // Grouping by supplier, invoice and currency gives one running balance per open invoice.
        var transactions = new GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices().Where(x => x.Date <= date).Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.PurchaseInvoice != null).GroupBy(x => new { x.Supplier, x.PurchaseInvoice, x.AccountCurrency });
        // Settled invoices sum to zero and are dropped, so the count covers only open invoices.
        // The total is negated, so balances of -300 and -200 show as 500, in the currency of the
        // supplier's first open invoice.
        return transactions.Select(x => new { x.Key.Supplier, x.Key.PurchaseInvoice, x.Key.AccountCurrency, Balance = x.Sum(y => y.AccountAmount) }).Where(x => x.Balance != 0).GroupBy(x => x.Supplier).OrderBy(x => x.Key.NameWithCode).Select(x => new Row
        {
            View = new SupplierStatementsUnpaidInvoicesView() { FileID = FileID, Key = x.Key.Key, Date = date, Theme = theme },
            Cells =
            [
                new() { Value = date },
                new() { Value = x.Key.Code },
                new() { Value = x.Key.Name },
                new() { Value = x.Count() },
                new() { Value = new CurrencyAmount(x.Sum(y => y.Balance) * -1, x.First().AccountCurrency) }
            ]
        }).ToArray();
    }

    #endregion

}
