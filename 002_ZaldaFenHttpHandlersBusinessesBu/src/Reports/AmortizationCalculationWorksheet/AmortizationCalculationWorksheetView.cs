using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.AmortizationCalculationWorksheet;

/// <summary>
/// The amortization of a period each intangible asset is due, straight line over its useful life
/// from the day it was first bought, against what amortization entries posted in the period; what
/// is still due is what "New amortization entry" (AmortizationEntryForm) enters.
/// </summary>
[ProtoContract]
internal sealed class AmortizationCalculationWorksheetView : Report2<TwoAccountsWebdotNet.Model.AmortizationCalculationWorksheet>
{
    public override string Name => Strings.AmortizationCalculationWorksheet;
    public override BusinessTemplate ParentHandler => new AmortizationCalculationWorksheetList { FileID = FileID };
    public override BusinessTemplate EditHandler => new AmortizationCalculationWorksheetForm { FileID = FileID, Key = Key };

    protected override TitleButton[] GetSecondaryButtons() =>
        [new TitleButton { Name = Strings.NewAmortizationEntry, HttpHandler = new AmortizationEntryForm { FileID = FileID, Source = Key, Referrer = ToUrl() } }];

    /// <summary>An asset's line of the worksheet: Amortization is what is still to enter for the period (negative when more was entered).</summary>
    internal sealed class Item
    {
        public Guid IntangibleAsset;
        public string Name;
        public int? UsefulLifeYears;
        public decimal Recalculated;
        public decimal Entries;
        public decimal Amortization;
    }

    /// <summary>
    /// The assets held in the period (not disposed of before it), by name. Cost is what was debited
    /// to the asset up to the end of the period; a life of 5 years on a cost of 1,825 bought on
    /// 1 January gives 1 a day, so 365 for a year and 31 for January. An asset with no life has none.
    /// </summary>
    internal static Item[] GetItems(string fileId, TwoAccountsWebdotNet.Model.AmortizationCalculationWorksheet report)
    {
        var baseCurrency = ApplicationData.Get(fileId).Single<TwoAccountsWebdotNet.Model.BaseCurrency>();
        var ledger = new GeneralLedger(fileId).Where(x => x.IntangibleAsset != null && x.Date <= report.ToDate).ToArray();
        var items = new List<Item>();
        foreach (var asset in ApplicationData.Get(fileId).OfType<TwoAccountsWebdotNet.Model.IntangibleAsset>().OrderBy(x => x.NameWithCode))
        {
            if (asset.DisposedIntangibleAsset && asset.DisposalDate < report.FromDate)
                continue;
            var lines = ledger.Where(x => x.IntangibleAsset == asset).ToArray();
            var bought = lines.Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssets && x.BaseAmount > 0).ToArray();
            if (bought.Length == 0)
                continue;
            var recalculated = 0m;
            if (asset.UsefulLifeYears > 0)
            {
                var start = bought.Min(x => x.Date);
                var lifeDays = (decimal)(start.AddYears(asset.UsefulLifeYears.Value) - start).Days;
                var end = asset.DisposedIntangibleAsset && asset.DisposalDate < report.ToDate ? asset.DisposalDate.Value : report.ToDate;
                // What is amortized from the start up to the end of a day, never more than the cost.
                decimal Until(DateTime date) => date < start ? 0 : bought.Sum(x => x.BaseAmount) * Math.Min((date - start).Days + 1, lifeDays) / lifeDays;
                recalculated = baseCurrency.Round(Until(end) - Until(report.FromDate.AddDays(-1)));
            }
            var entries = -lines.Where(x => x.GeneralLedgerAccount.IsControlAccountForIntangibleAssetsAccumulatedAmortization && x.Transaction is TwoAccountsWebdotNet.Model.AmortizationEntry && x.Date >= report.FromDate).Sum(x => x.BaseAmount);
            items.Add(new Item { IntangibleAsset = asset.Key, Name = asset.NameWithCode, UsefulLifeYears = asset.UsefulLifeYears, Recalculated = recalculated, Entries = entries, Amortization = recalculated - entries });
        }
        return items.ToArray();
    }

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.AmortizationCalculationWorksheet report)
    {
        var viewModel = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };
        viewModel.Columns.Add(new Column { Name = Strings.UsefulLifeYears, NumberStyle = NumberStyle.Quantity, HideTotals = true });
        viewModel.Columns.Add(new Column { Name = Strings.RecalculatedAmortization });
        viewModel.Columns.Add(new Column { Name = Strings.AmortizationEntries });
        viewModel.Columns.Add(new Column { Name = Strings.Difference, IsBold = true });
        var items = GetItems(FileID, report);
        foreach (var item in items)
        {
            var row = new SimpleRow { Name = item.Name, ExcludeIfZero = true };
            row.Cells.Add(new Cell { Value = item.UsefulLifeYears });
            row.Cells.Add(new Cell { Value = item.Recalculated });
            row.Cells.Add(new Cell { Value = item.Entries });
            row.Cells.Add(new Cell { Value = item.Amortization });
            viewModel.Rows.Add(row);
        }
        viewModel.Rows.Add(new TotalRow());
        if (!items.Any(x => x.Amortization > 0))
            viewModel.CustomMessage = "Nothing is required.";
        return viewModel;
    }
}
