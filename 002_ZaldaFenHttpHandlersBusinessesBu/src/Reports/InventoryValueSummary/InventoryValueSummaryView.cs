using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryValueSummary;

/// <summary>
/// The inventory value summary of a period: for each item, the quantity and value held at its
/// start, what came in and went out in it (at cost: what was paid, and the average cost of what
/// left, GeneralLedger.CalculateInventoryCostOfGoodsSold) and what is held at its end.
/// </summary>
[ProtoContract]
sealed class InventoryValueSummaryView : Report2<TwoAccountsWebdotNet.Model.InventoryValueSummary>
{
    public override string Name => Strings.InventoryValueSummary;
    public override BusinessTemplate ParentHandler => new InventoryValueSummaryList { FileID = FileID };
    public override BusinessTemplate EditHandler => new InventoryValueSummaryForm { FileID = FileID, Key = Key };

    public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.InventoryValueSummary report)
    {
        var viewModel = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };
        foreach (var (name, isQty) in new[] { (Strings.OpeningQty, true), (Strings.Opening_balance, false), (Strings.QtyIn, true), (Strings.ValueIn, false), (Strings.QtyOut, true), (Strings.ValueOut, false), (Strings.ClosingQty, true), (Strings.Closing_balance, false) })
            viewModel.Columns.Add(new Column { Name = name, NumberStyle = isQty ? NumberStyle.Quantity : NumberStyle.Currency, HideTotals = isQty, IsBold = name == Strings.Closing_balance });
        // The stock lines of the documents that post (not delivery notes and goods receipts), costed.
        var lines = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
            .Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.InventoryItem != null && x.Transaction?.IsGeneralLedgerTransaction() != false && !x.IsTaxTransaction && x.Date <= report.ToDate).ToArray();
        foreach (var item in lines.GroupBy(x => x.InventoryItem).OrderBy(x => x.Key.NameWithCode))
        {
            var before = item.Where(x => x.Date < report.FromDate).ToArray();
            // A transfer's two legs move stock between locations, not in or out of the business.
            var period = item.Where(x => x.Date >= report.FromDate && x.InventoryTransfer == null).ToArray();
            var row = new SimpleRow { Name = item.Key.NameWithCode, ExcludeIfZero = true };
            foreach (var value in new decimal[]
            {
                before.Sum(x => x.Qty ?? 0), before.Sum(x => x.BaseAmount),
                period.Where(x => x.Qty > 0).Sum(x => x.Qty.Value), period.Where(x => x.Qty > 0).Sum(x => x.BaseAmount),
                -period.Where(x => x.Qty < 0).Sum(x => x.Qty.Value), -period.Where(x => x.Qty < 0).Sum(x => x.BaseAmount),
                item.Sum(x => x.Qty ?? 0), item.Sum(x => x.BaseAmount),
            })
                row.Cells.Add(new Cell { Value = value });
            viewModel.Rows.Add(row);
        }
        viewModel.Rows.Add(new TotalRow());
        return viewModel;
    }
}
