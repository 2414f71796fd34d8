using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>The ledger step of inventory: the cost of the goods that leave stock.</summary>
public partial class GeneralLedger
{
    /// <summary>
    /// Costs, in date order, each stock movement marked IsCostOfGoodsSold (a sale, a write-off, the
    /// goods leaving on a transfer) at the item's average cost at that moment: what its stock cost
    /// over the quantity held. Bought 10 for 100 and 10 for 140, 5 sold cost 60. The movement's
    /// inventory line is credited with the cost, and CostOfGoodsSoldQty tells the quantity costed.
    /// The cost goes to the document's lines of no amount that bring goods in for the same document
    /// line (the goods arriving on a transfer), else to those of the whole document; where it has
    /// none, to the inventory write-offs account for a write-off and to inventory cost for anything
    /// else, there with the item and CostOfGoodsSoldQty. When stock holds less than a movement
    /// takes, only what it holds is costed: 10 sold of 7 held cost the 7, and the 3 missing (the
    /// insufficient quantity) cost nothing. Goods coming back (a return) come in at the average cost.
    /// </summary>
    public GeneralLedger CalculateInventoryCostOfGoodsSold()
    {
        var replaced = new Dictionary<GeneralLedgerTransaction, GeneralLedgerTransaction>();
        var added = new List<GeneralLedgerTransaction>();
        var stock = new Dictionary<Guid, (decimal Qty, decimal Cost)>();
        var lastAverage = new Dictionary<Guid, decimal>();
        var movements = lines.Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.InventoryItem != null && x.Qty.HasValue && !x.IsTaxTransaction && x.Transaction?.IsGeneralLedgerTransaction() != false);
        // On one date, what only brings goods in comes first, then what moves them, then what only takes them out.
        foreach (var document in movements.GroupBy(x => x.Transaction).OrderBy(x => x.Min(y => y.Date)).ThenBy(x => (x.Any(y => y.Qty < 0) ? 1 : 0) + (x.Any(y => y.Qty > 0) ? 0 : 1)))
        {
            var costed = new List<GeneralLedgerTransaction>();
            foreach (var line in document.Where(x => x.IsCostOfGoodsSold))
            {
                var (qty, cost) = stock.GetValueOrDefault(line.InventoryItem.Key);
                var costedQty = line.Qty.Value < 0 ? -Math.Min(-line.Qty.Value, Math.Max(qty, 0)) : line.Qty.Value;
                // Goods coming back when none are held come in at the last average cost.
                var amount = qty > 0 ? baseCurrency.Round(cost * costedQty / qty) : costedQty > 0 ? baseCurrency.Round(lastAverage.GetValueOrDefault(line.InventoryItem.Key) * costedQty) : 0;
                if (qty > 0)
                    lastAverage[line.InventoryItem.Key] = cost / qty;
                stock[line.InventoryItem.Key] = (qty + costedQty, cost + amount);
                var priced = replaced[line] = WithBaseAmount(line, amount);
                priced.CostOfGoodsSoldQty = costedQty;
                costed.Add(priced);
            }
            var arriving = document.Where(x => costed.Count > 0 && !x.IsCostOfGoodsSold && x.BaseAmount == 0 && x.Qty > 0).ToArray();
            foreach (var line in arriving)
            {
                var from = costed.Where(x => x.TransactionLine != null && x.TransactionLine == line.TransactionLine).ToArray();
                var fromQty = arriving.Where(x => from.Length == 0 || x.TransactionLine == line.TransactionLine).Sum(x => x.Qty.Value);
                var amount = -baseCurrency.Round((from.Length == 0 ? costed.ToArray() : from).Sum(x => x.BaseAmount) * line.Qty.Value / fromQty);
                replaced[line] = WithBaseAmount(line, amount);
                // The goods arriving on a transfer carry the quantity costed for them, so the item's transactions net the transfer to nothing.
                if (from.Length > 0)
                    replaced[line].CostOfGoodsSoldQty = -from.Sum(x => x.CostOfGoodsSoldQty) * line.Qty.Value / fromQty;
            }
            if (arriving.Length == 0)
                foreach (var line in costed.Where(x => x.BaseAmount != 0))
                {
                    var writtenOff = line.Transaction is InventoryWriteOff;
                    var contra = WithBaseAmount(line, -line.BaseAmount, writtenOff ? AccountKeys.InventoryWriteOffs : AccountKeys.InventoryCost);
                    (contra.Qty, contra.InventoryLocation, contra.IsAutomaticCostOfGoodsSalesTransaction) = (null, null, true);
                    if (writtenOff)
                        (contra.Item, contra.InventoryItem, contra.CostOfGoodsSoldQty) = (null, null, null);
                    added.Add(contra);
                }
            foreach (var line in document.Where(x => !x.IsCostOfGoodsSold))
            {
                var (qty, cost) = stock.GetValueOrDefault(line.InventoryItem.Key);
                stock[line.InventoryItem.Key] = (qty + line.Qty.Value, cost + (replaced.GetValueOrDefault(line) ?? line).BaseAmount);
            }
        }
        return new GeneralLedger([.. lines.Select(x => replaced.GetValueOrDefault(x) ?? x), .. added], baseCurrency) { database = database };
    }

    /// <summary>A copy of the line with that amount in the base currency, on another account if one is given.</summary>
    GeneralLedgerTransaction WithBaseAmount(GeneralLedgerTransaction line, decimal amount, Guid? account = null)
    {
        var copy = line.Clone();
        if (account.HasValue && Generated(account.Value, line.Date, amount) is var other)
            (copy.GeneralLedgerAccount, copy.BalanceSheetAccount, copy.ProfitAndLossAccount, copy.Account, copy.ContraTransactions) = (other.GeneralLedgerAccount, other.BalanceSheetAccount, other.ProfitAndLossAccount, other.Account, [line]);
        (copy.TransactionAmount, copy.TransactionCurrency, copy.AccountAmount, copy.AccountCurrency, copy.BaseAmount, copy.ExchangeRate) = (amount, baseCurrency, amount, baseCurrency, amount, null);
        return copy;
    }
}
