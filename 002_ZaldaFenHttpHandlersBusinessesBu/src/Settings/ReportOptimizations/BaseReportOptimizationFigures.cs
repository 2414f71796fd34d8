using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>
/// A figure of a report optimization taken apart: the sum of each of its reporting categories,
/// as the report adds them, each opening its ledger lines.
/// </summary>
abstract class BaseReportOptimizationFigures : BaseReportOptimizationTransactions
{
    /// <summary>The page of the ledger lines of one category.</summary>
    protected virtual BaseReportOptimizationTransactions GetTransactionsHandler() => new ReportOptimizationTransactions();

    protected override Column[] GetColumns() =>
    [
        new("name") { Name = Strings.Name },
        new("amount") { Name = Strings.Amount, Type = typeof(decimal), Sum = true },
    ];

    protected override IEnumerable<Row> GetRows()
    {
        var ledger = GetLedger();
        foreach (var key in ReportingCategories ?? [])
        {
            var category = ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(key);
            var amount = ledger.Where(x => x.ReportingCategory == key || x.ReportingCategoryReversed == key).Sum(x => x.BaseAmount);
            if (category is TaxCodeReversedReportingCategory) amount *= -1;
            if (ReverseSigns) amount *= -1;
            var transactions = Copy(GetTransactionsHandler());
            transactions.ReportingCategories = [key];
            yield return new Row { Cells = [new() { Value = category?.Name }, new() { Value = amount, HttpHandler = transactions }] };
        }
    }
}
