using System.Linq;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports;

/// <summary>
/// The Reports tab: every report of the program by name, each opening its list of stored report
/// records (the Table of the report's folder); a report whose pages are not in this build is named
/// without a link.
/// </summary>
[ProtoContract]
internal sealed class Reports : BusinessTemplate
{
    internal static readonly string[] Names =
    [
        "AmortizationCalculationWorksheet", "BalanceSheet", "BankAccountSummary", "BillableTimeSummary", "CapitalAccountsSummary",
        "CashFlowStatement", "ConsolidateBalanceSheet", "CustomReports", "CustomerStatementsTransactions", "CustomerStatementsUnpaidInvoices",
        "CustomerSummary", "DepreciationCalculationWorksheet", "DivisionExceptionReport", "EmployeeSummary", "ExpenseClaimsSummary",
        "FixedAssetSummary", "ForecastProfitAndLossStatement", "GeneralLedgerSummary", "GeneralLedgerTransactions", "IntangibleAssetSummary",
        "InventoryABCAnalysis", "InventoryPriceList", "InventoryProfitMargin", "InventoryQuantityByLocation", "InventoryQuantitySummary",
        "InventoryValueSummary", "Investments.InvestmentRevaluationWorksheet", "Investments.InvestmentSummary", "Investments.RealizedInvestmentGainsSummary",
        "Investments.UnrealizedInvestmentGainsSummary", "PayslipSummary", "PayslipTotalsPerItemAndEmployee", "ProfitAndLossStatement",
        "ProfitAndLossStatementActualVsBudget", "ReceiptsAndPaymentsSummary", "ReportOptimizationReports", "SalesInvoiceTotalsByCustomField",
        "SalesInvoiceTotalsByItem", "StatementOfChangesInEquity", "SupplierStatementsTransactions", "SupplierStatementsUnpaidInvoices",
        "SupplierSummary", "TaxAudit", "TaxReconciliation", "TaxTransactions", "TrialBalance",
    ];

    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue("Reports");

    /// <summary>
    /// The list page of a report: the Table (or NakedObjects list) of its folder's namespace, the one
    /// named …List before its drill-down tables, or null when none is built. The reports of report
    /// optimizations are listed under their optimization, whose list is in Settings.
    /// </summary>
    internal static System.Type GetList(string name) => name == "ReportOptimizationReports" ? typeof(Settings.ReportOptimizations.ReportOptimizations) : typeof(Reports).Assembly.GetTypes().OrderBy(x => !x.Name.EndsWith("List"))
        .FirstOrDefault(x => x.Namespace == typeof(Reports).Namespace + "." + name && (typeof(Table).IsAssignableFrom(x) || typeof(NakedObjects).IsAssignableFrom(x)) && !x.IsAbstract);

    protected override void InnerGet2()
    {
        using (Ul())
            foreach (var name in Names.OrderBy(x => TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(x.Split('.').Last())))
                using (Li())
                {
                    var text = TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(name.Split('.').Last());
                    if (GetList(name) is not { } type) { Write(text); continue; }
                    var list = (BusinessTemplate)System.Activator.CreateInstance(type);
                    list.FileID = FileID;
                    using (A(list.ToUrl()))
                        Write(text);
                }
    }
}
