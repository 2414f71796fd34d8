using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.FixedAssetSummary;

/// <summary>
/// The fixed asset summary of a period: for each asset, a line at cost and a line of accumulated
/// depreciation, each with its balance at the start of the period, what was bought, what a sale
/// brought in, the depreciation entered, what the disposal took off (GeneralLedger.DisposeFixedAssets)
/// and the balance at the end.
/// </summary>
[ProtoContract]
sealed class FixedAssetSummaryView : Report2<TwoAccountsWebdotNet.Model.FixedAssetSummary>
{
    public override string Name => TwoAccountsWebdotNet.Globalization.Strings.FixedAssetSummary;
    public override BusinessTemplate EditHandler => new FixedAssetSummaryForm { FileID = FileID, Key = Key };
    public override BusinessTemplate ParentHandler => new FixedAssetSummaryList { FileID = FileID };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.FixedAssetSummary report)
    {
        var result = new ViewModel { Subtitle = string.Format(For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };
        foreach (var name in new[] { Opening_balance, AcquisitionCost, ConsiderationReceived, Depreciation, ProfitLoss })
            result.Columns.Add(new Column { Name = name, NumberStyle = NumberStyle.CurrencyParentheses });
        result.Columns.Add(new Column { Name = Closing_balance, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
        var ledger = new GeneralLedger(FileID).DisposeFixedAssets().Where(x => x.FixedAsset != null && x.Date <= report.ToDate).ToArray();
        foreach (var asset in ledger.Select(x => x.FixedAsset).Distinct().OrderBy(x => x.NameWithCode))
        {
            var group = new GroupRow { Name = asset.NameWithCode };
            foreach (var (name, isCost) in new[] { (AtCost, true), (AccumulatedDepreciation, false) })
            {
                var lines = ledger.Where(x => x.FixedAsset == asset && (isCost ? x.GeneralLedgerAccount.IsControlAccountForFixedAssets : x.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation)).ToArray();
                var period = lines.Where(x => x.Date >= report.FromDate).ToArray();
                // A document's line on the cost account is a purchase (debit) or what a sale brought
                // in (credit); on the depreciation account, a depreciation entry. The lines with no
                // document are the disposal's.
                var row = new SimpleRow { Name = name, ExcludeIfZero = true };
                row.Cells.Add(new Cell { Value = lines.Where(x => x.Date < report.FromDate).Sum(x => x.BaseAmount) });
                row.Cells.Add(new Cell { Value = isCost ? period.Where(x => x.Transaction != null && x.BaseAmount > 0).Sum(x => x.BaseAmount) : null });
                row.Cells.Add(new Cell { Value = isCost ? period.Where(x => x.Transaction != null && x.BaseAmount < 0).Sum(x => x.BaseAmount) : null });
                row.Cells.Add(new Cell { Value = isCost ? null : period.Where(x => x.Transaction != null).Sum(x => x.BaseAmount) });
                row.Cells.Add(new Cell { Value = period.Where(x => x.Transaction == null).Sum(x => x.BaseAmount) });
                row.Cells.Add(new Cell { Value = lines.Sum(x => x.BaseAmount) });
                group.Rows.Add(row);
            }
            result.Rows.Add(group);
        }
        result.Rows.Add(new TotalRow());
        return result;
    }
}
