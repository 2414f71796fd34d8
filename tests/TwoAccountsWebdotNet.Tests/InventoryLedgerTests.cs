/*
 * Checks the ledger's cost-of-goods-sold step, which values sales, returns, transfers, write-offs
 * and production at the average cost of what was bought before them. Each test saves purchase and
 * sales invoices for one widget, runs the step on a new GeneralLedger through Costed, and reads
 * the stock, cost and write-off lines it returns. Goods going out and their cost show as negatives
 * on inventory on hand.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Tests;

/// <summary>The ledger's cost-of-goods-sold step at average cost, and the postings of inventory transfers and write-offs.</summary>
public class InventoryLedgerTests
{
    const string Business = "inventory";
    readonly InventoryItem widget = new() { Key = Guid.NewGuid(), Name = "Widget" };
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Carla" };
    readonly Supplier supplier = new() { Key = Guid.NewGuid(), Name = "Sam" };
    readonly InventoryLocation shop = new() { Key = Guid.NewGuid(), Name = "Shop" };
    readonly InventoryLocation store = new() { Key = Guid.NewGuid(), Name = "Store" };

    public InventoryLedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        ApplicationData.Process(Business, [widget, customer, supplier, shop, store]);
    }

    static void Save(params Model.Object[] records) => ApplicationData.Process(Business, records);

    /// <summary>
    /// A purchase invoice on the given day of March 2026 for qty widgets at unitPrice each.
    /// </summary>
    PurchaseInvoice Buy(int day, decimal qty, decimal unitPrice) => new() { Key = Guid.NewGuid(), IssueDate = new(2026, 3, day), Supplier = supplier.Key, Lines = [new() { Item = widget.Key, Qty = qty, PurchaseUnitPrice = unitPrice }] };

    /// <summary>
    /// A sale on the given day. Its price of 50 plays no part in the costs tested.
    /// </summary>
    SalesInvoice Sell(int day, decimal qty) => new() { Key = Guid.NewGuid(), IssueDate = new(2026, 3, day), Customer = customer.Key, Lines = [new() { Item = widget.Key, Qty = qty, SalesUnitPrice = 50 }] };

    /// <summary>
    /// Runs the costing step on a new ledger, so it sees everything saved so far.
    /// </summary>
    static GeneralLedgerTransaction[] Costed() => new GeneralLedger(Business).CalculateInventoryCostOfGoodsSold().ToArray();

    static decimal Sum(IEnumerable<GeneralLedgerTransaction> lines, Guid account) => lines.Where(x => x.GeneralLedgerAccount.Key == account).Sum(x => x.BaseAmount);

    [Fact]
    public void SaleIsCostedAtTheAverageCostOfWhatWasBoughtBeforeIt()
    {
        var sale = Sell(5, 5);
        // The later purchase at another price is no part of the sale's cost.
        Save(Buy(1, 10, 10), Buy(2, 10, 14), sale, Buy(9, 10, 100));
        var lines = Costed();
        var stock = lines.Single(x => x.Transaction.Key == sale.Key && x.GeneralLedgerAccount.IsInventoryOnHand);
        Assert.Equal((-60m, -5m), (stock.BaseAmount, stock.CostOfGoodsSoldQty));
        var cost = lines.Single(x => x.GeneralLedgerAccount.Key == AccountKeys.InventoryCost);
        // The cost line debits 60 and carries the same −5 quantity as the stock line.
        Assert.Equal((60m, -5m, widget.Key, sale.Key), (cost.BaseAmount, cost.CostOfGoodsSoldQty.Value, cost.InventoryItem.Key, cost.Transaction.Key));
        // The added cost line has no Qty; its quantity sits only in CostOfGoodsSoldQty.
        Assert.True(cost.IsAutomaticCostOfGoodsSalesTransaction && cost.Qty == null && cost.ProfitAndLossAccount != null);
        // Stock is 100 + 140 + 1000 bought, less the 60 taken out.
        Assert.Equal(100 + 140 + 1000 - 60m, Sum(lines, AccountKeys.InventoryOnHand));
        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        // The ledger without the step leaves the sale's stock line at no cost.
        Assert.Equal(0, Sum(new GeneralLedger(Business).Where(x => x.Transaction.Key == sale.Key), AccountKeys.InventoryOnHand));
    }

    [Fact]
    public void OnlyTheQuantityHeldIsCostedAndTheInsufficientQuantityCostsNothing()
    {
        var first = Sell(2, 10);
        var second = Sell(4, 5);
        // 7 are bought at 10 and then 10 are sold. Only the 7 held are costed, at 70, while the
        // line keeps the full −10 sold as Qty.
        Save(Buy(1, 7, 10), first, Buy(3, 5, 12), second);
        var lines = Costed().Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.IsCostOfGoodsSold).ToDictionary(x => x.Transaction.Key);
        Assert.Equal((-70m, -7m, -10m), (lines[first.Key].BaseAmount, lines[first.Key].CostOfGoodsSoldQty, lines[first.Key].Qty));
        // The 3 missing are not taken from the next purchase: it is sold whole at its own cost.
        Assert.Equal((-60m, -5m), (lines[second.Key].BaseAmount, lines[second.Key].CostOfGoodsSoldQty));
    }

    [Fact]
    public void ReturnComesBackAtTheAverageCost()
    {
        var credit = new CreditNote { Key = Guid.NewGuid(), IssueDate = new(2026, 3, 3), Customer = customer.Key, Lines = [new() { Item = widget.Key, Qty = 2, SalesUnitPrice = 50 }] };
        // 4 bought at 10 are all sold, then 2 are returned by the credit note.
        Save(Buy(1, 4, 10), Sell(2, 4), credit);
        var lines = Costed().Where(x => x.Transaction.Key == credit.Key).ToArray();
        // They come back at the average cost of 10: 20 into stock and 20 off cost.
        Assert.Equal((20m, 2m), (Sum(lines, AccountKeys.InventoryOnHand), lines.Single(x => x.GeneralLedgerAccount.IsInventoryOnHand).CostOfGoodsSoldQty));
        Assert.Equal(-20m, Sum(lines, AccountKeys.InventoryCost));
    }

    [Fact]
    public void TransferMovesQuantityBetweenLocationsAndItsCostWithIt()
    {
        var transfer = new InventoryTransfer { Key = Guid.NewGuid(), Date = new(2026, 3, 2), InventoryLocation = shop.Key, ToInventoryLocation = store.Key, Lines = [new() { Item = widget.Key, Qty = 4 }] };
        // 10 are bought at 10, 4 move from the shop to the store, and then all 10 are sold.
        Save(Buy(1, 10, 10), transfer, Sell(3, 10));
        var lines = Costed().Where(x => x.Transaction.Key == transfer.Key).ToArray();
        // 4 × 10 = 40 leaves the shop and enters the store.
        Assert.Equal([("Shop", -4m, -40m), ("Store", 4m, 40m)], lines.Select(x => (x.InventoryLocation.Name, x.Qty.Value, x.BaseAmount)).OrderBy(x => x.Name));
        Assert.All(lines, x => Assert.Equal(transfer.Key, x.InventoryTransfer.Key));
        // The value stays in stock, and the average cost is the same for the sale after.
        Assert.Equal(100m, Sum(Costed(), AccountKeys.InventoryCost));
    }

    [Fact]
    public void WriteOffLowersQuantityAndPostsItsCostToWriteOffs()
    {
        var writeOff = new InventoryWriteOff { Key = Guid.NewGuid(), Date = new(2026, 3, 2), InventoryLocation = shop.Key, Lines = [new() { Item = widget.Key, Qty = 3 }] };
        // 3 of the 10 bought at 12 are written off at the shop.
        Save(Buy(1, 10, 12), writeOff);
        var lines = Costed().Where(x => x.InventoryWriteOff?.Key == writeOff.Key).ToArray();
        var stock = lines.Single(x => x.InventoryItem != null);
        // 3 × 12 = 36 comes off stock, and the same 36 is debited to write-offs.
        Assert.Equal((-3m, -36m, "Shop"), (stock.Qty.Value, stock.BaseAmount, stock.InventoryLocation.Name));
        var expense = lines.Single(x => x.InventoryItem == null);
        Assert.Equal((AccountKeys.InventoryWriteOffs, 36m), (expense.GeneralLedgerAccount.Key, expense.BaseAmount));
    }

    [Fact]
    public void OnOneDateGoodsComeInBeforeTheyGoOut()
    {
        var sale = Sell(1, 4);
        // The sale is saved first and the purchase second, both on day 1. Costing still takes the
        // purchase first, so the 4 sold cost 4 × 10 = 40.
        Save(sale, Buy(1, 10, 10));
        Assert.Equal(-40m, Costed().Single(x => x.Transaction.Key == sale.Key && x.GeneralLedgerAccount.IsInventoryOnHand).BaseAmount);
    }

    [Fact]
    public void ProductionOrderGivesTheFinishedItemTheCostOfItsComponents()
    {
        var kit = new InventoryItem { Key = Guid.NewGuid(), Name = "Kit" };
        // Two kits are made from 4 widgets.
        var order = new ProductionOrder { Key = Guid.NewGuid(), Date = new(2026, 3, 2), FinishedInventoryItem = kit.Key, Qty = 2, BillOfMaterials = [new() { BillOfMaterials = widget.Key, Qty = 4 }] };
        Save(kit, Buy(1, 10, 12), order);
        var lines = Costed().Where(x => x.Transaction.Key == order.Key).ToArray();
        var used = lines.Single(x => x.IsCostOfGoodsSold);
        var made = lines.Single(x => !x.IsCostOfGoodsSold);
        // The 4 widgets are used at the average cost of 12, 48 in all, and the 2 kits take in the
        // same 48.
        Assert.Equal((widget.Key, -4m, -48m), (used.InventoryItem.Key, used.Qty.Value, used.BaseAmount));
        Assert.Equal((kit.Key, 2m, 48m), (made.InventoryItem.Key, made.Qty.Value, made.BaseAmount));
        // Production moves value between items in stock, so no line reaches the inventory cost
        // account.
        Assert.DoesNotContain(Costed(), x => x.GeneralLedgerAccount.Key == AccountKeys.InventoryCost);
    }
}
