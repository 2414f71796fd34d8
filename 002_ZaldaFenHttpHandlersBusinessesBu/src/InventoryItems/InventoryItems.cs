using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework.Html;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;

/// <summary>
/// The Inventory Items tab: each inventory item with its code and name, the quantities on hand, to
/// receive and to deliver, each opening the page that adds it up, and the cost of what is on hand.
/// Where the business has locations, or items that track quantities to receive or to deliver, the
/// quantities as those count them (by location, by supplier, by customer) show too. Production-stage
/// and find-and-merge pages are reached from here.
/// </summary>
[ProtoContract]
internal sealed class InventoryItems : NakedObjectsWithAutomaticRows<InventoryItem>
{
    [NakedObjects.Guid("5f0c2b1e-8d4a-4e7b-9c31-2a6f0d8e4b17")]
    public string[] GetItemCode(InventoryItem[] rows) => rows.Select(x => x.ItemCode).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("9b3e7a52-1c6d-4f08-a2e9-7d5c3b1f6a84")]
    public string[] GetItemName(InventoryItem[] rows) => rows.Select(x => x.Name).ToArray();

    /// <summary>What InventoryItemQtyOnHand lists: the movements of the documents that post, goods receipts and delivery notes taking the place of the invoices of orders.</summary>
    [NakedObjects.Default, NakedObjects.Guid("c4a81e6f-3b27-4d95-8e0a-6f2d9c7b5e31")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyOnHand(InventoryItem[] rows)
    {
        var qty = Movements().Where(x => x.Transaction switch
        {
            SalesInvoice y => !y.SalesOrder.HasValue,
            PurchaseInvoice y => !y.PurchaseOrder.HasValue,
            GoodsReceipt y => y.PurchaseOrder.HasValue && x.Supplier == null,
            DeliveryNote y => y.SalesOrder.HasValue && x.Customer == null,
            _ => x.Transaction is not InventoryTransfer,
        }).GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => Tuple.Create(qty.GetValueOrDefault(x.Key), (BusinessTemplate)new InventoryItemQtyOnHand { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>What InventoryItemQtyToReceive adds up: the purchase orders' quantities less what goods receipts received for them.</summary>
    [NakedObjects.Default, NakedObjects.Guid("cf180e92-97a5-4542-8d12-3f254d985f3c")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToReceive(InventoryItem[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var qty = database.OfType<PurchaseOrder>().SelectMany(x => x.GetGeneralLedgerTransactions(database))
            .Concat(database.OfType<GoodsReceipt>().Where(x => x.PurchaseOrder.HasValue).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.Supplier == null).Select(Negated))
            .Where(x => x.InventoryItem != null && x.Qty.HasValue).GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => Tuple.Create(qty.GetValueOrDefault(x.Key), (BusinessTemplate)new InventoryItemQtyToReceive { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>What InventoryItemQtyToDeliver adds up: the sales orders' quantities less what delivery notes delivered for them.</summary>
    [NakedObjects.Default, NakedObjects.Guid("506338a7-0912-4943-a753-31e0a8ca57ba")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToDeliver(InventoryItem[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var qty = database.OfType<SalesOrder>().SelectMany(x => x.GetGeneralLedgerTransactions(database)).Select(Negated)
            .Concat(database.OfType<DeliveryNote>().Where(x => x.SalesOrder.HasValue).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.Customer == null))
            .Where(x => x.InventoryItem != null && x.Qty.HasValue).GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => Tuple.Create(qty.GetValueOrDefault(x.Key), (BusinessTemplate)new InventoryItemQtyToDeliver { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>The cost of what is on hand over its quantity, as InventoryItemTransactions adds them up; none when nothing is on hand.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("4953ded9-e9c7-43de-bf5f-340bf224d170")]
    public Tuple<decimal, Currency>[] GetAverageCost(InventoryItem[] rows)
    {
        var currency = ApplicationData.Get(FileID).Single<BaseCurrency>();
        var costs = Costs();
        return rows.Select(x => costs.TryGetValue(x.Key, out var c) && c.Qty > 0 ? Tuple.Create(currency.Round(c.Cost / c.Qty), (Currency)currency) : null).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("7237df5b-4aa1-417e-9fef-5da222751e66")]
    public Tuple<decimal, Currency, BusinessTemplate>[] GetTotalCost(InventoryItem[] rows)
    {
        var currency = ApplicationData.Get(FileID).Single<BaseCurrency>();
        var costs = Costs();
        return rows.Select(x => Tuple.Create(costs.GetValueOrDefault(x.Key).Cost, (Currency)currency, (BusinessTemplate)new InventoryItemTransactions { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>The quantity on hand of InventoryItemObsoleteQtyOnHand, by location.</summary>
    [NakedObjects.Default, NakedObjects.Guid("1d9ff26b-5a41-4232-b3af-7ba09b85ff52")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyOnHandByLocation(InventoryItem[] rows)
    {
        var movements = Movements().Where(x => x.Qty != 0).ToLookup(x => x.InventoryItem.Key);
        return rows.Select(item => Tuple.Create(movements[item.Key].Where(x => item.TrackQuantityToReceive || item.TrackQuantityToDeliver
            ? (!item.TrackQuantityToReceive || x.Supplier == null) && (!item.TrackQuantityToDeliver || x.Customer == null)
            : x.Transaction is not (GoodsReceipt or DeliveryNote)).Sum(x => x.Qty.Value), (BusinessTemplate)new InventoryItemObsoleteQtyOnHand { FileID = FileID, InventoryItem = item.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>The quantity to deliver of InventoryItemObsoleteQtyToDeliver, by customer.</summary>
    [NakedObjects.Default, NakedObjects.Guid("c86c9aeb-c84a-4656-9179-5faddfe18da2")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToDeliverByCustomer(InventoryItem[] rows)
    {
        var qty = Movements().Where(x => x.Customer != null).GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => -x.Sum(y => y.Qty.Value));
        return rows.Select(x => Tuple.Create(qty.GetValueOrDefault(x.Key), (BusinessTemplate)new InventoryItemObsoleteQtyToDeliver { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>The quantity to receive of InventoryItemObsoleteQtyToReceive, by supplier.</summary>
    [NakedObjects.Default, NakedObjects.Guid("db3f4a62-ccfb-4b3b-b0b6-6d27a40df328")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToReceiveBySupplier(InventoryItem[] rows)
    {
        var qty = Movements().Where(x => x.Supplier != null).GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => Tuple.Create(qty.GetValueOrDefault(x.Key), (BusinessTemplate)new InventoryItemObsoleteQtyToReceive { FileID = FileID, InventoryItem = x.Key, Referrer = ToUrl() })).ToArray();
    }

    /// <summary>The columns, but for those of quantities the business does not track.</summary>
    internal override Column[] GetColumns()
    {
        var database = ApplicationData.Get(FileID);
        var items = database.OfType<InventoryItem>().ToArray();
        var untracked = new[]
        {
            (nameof(GetQtyOnHandByLocation), !database.OfType<InventoryLocation>().Any() && !items.Any(x => x.TrackQuantityToReceive || x.TrackQuantityToDeliver)),
            (nameof(GetQtyToReceiveBySupplier), !items.Any(x => x.TrackQuantityToReceive)),
            (nameof(GetQtyToDeliverByCustomer), !items.Any(x => x.TrackQuantityToDeliver)),
        }.Where(x => x.Item2).Select(x => x.Item1[3..]).ToArray();
        return base.GetColumns().Where(x => !untracked.Contains(x.MergeTag)).ToArray();
    }

    /// <summary>The ledger's item movements: not tax lines, nor the stock lines a sale adds for its cost.</summary>
    IEnumerable<GeneralLedgerTransaction> Movements() => new GeneralLedger(FileID).Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem != null && x.Qty.HasValue);

    /// <summary>Per item, the quantity and cost of the inventory lines of the documents that post, costed.</summary>
    Dictionary<Guid, (decimal Qty, decimal Cost)> Costs() => new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
        .Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.InventoryItem != null && x.Transaction.IsGeneralLedgerTransaction())
        .GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => (x.Sum(y => y.Qty ?? 0), x.Sum(y => y.AccountAmount)));

    static GeneralLedgerTransaction Negated(GeneralLedgerTransaction line) => new() { InventoryItem = line.InventoryItem, Qty = -line.Qty };

    protected override void OnFooterEndSection(Context context)
    {
        using (A(new InventoryItemsFindAndMerge { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default btn-xs", style: "font-weight: bolder"))
            Write(Strings.FindAndMerge);
        base.OnFooterEndSection(context);
    }
}
