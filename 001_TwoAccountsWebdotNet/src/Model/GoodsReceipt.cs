using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("eaac00f6-3f91-4f97-9359-6302d2dcfac2")]
public class GoodsReceipt : Transaction
{
    [ProtoMember(1)] public CustomFields CustomFields;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? Supplier;
    [ProtoMember(6)] public Guid? PurchaseOrder;
    [ProtoMember(7)] public Guid? PurchaseInvoice;
    /// <summary>The order's number when no purchase order is linked.</summary>
    [ProtoMember(8)] public string OrderNumber;
    [ProtoMember(9)] public string InvoiceNumber;
    [ProtoMember(10)] public Guid? InventoryLocation;
    [ProtoMember(11)] public Line[] Lines;
    [ProtoMember(12)] public bool HasLineNumber;
    [ProtoMember(13)] public bool HasGoodsReceiptCustomTheme;
    [ProtoMember(14)] public Guid? GoodsReceiptCustomTheme;

    [ProtoContract]
    public class Line : ITransactionLine
    {
        [ProtoMember(1)] public Guid? Item;
        [ProtoMember(2)] public string LineDescription;
        [ProtoMember(3)] public decimal? Qty;
        [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;

        public string GetLineDescription(Transaction transaction) => LineDescription;

        public decimal? GetUnitPrice(Transaction transaction) => null;

        public Dictionary<Guid, string> GetCustomFields() => CustomFields;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>It moves goods, not money.</summary>
    public override bool IsGeneralLedgerTransaction() => false;

    /// <summary>
    /// Two lines of no amount for each inventory item received: one of the supplier, its quantity
    /// negative (a purchase invoice of the item posts it positive, and an order it is for
    /// positive, so the sums give what is left to receive), and the goods arriving in stock at the
    /// receipt's location, of no supplier, its quantity positive.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, Date, supplier?.Currency);
        foreach (var line in Lines ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.Item) is { } item && line.Qty.HasValue)
                foreach (var qty in new[] { -line.Qty, line.Qty })
                {
                    var received = posting.Add(AccountKeys.InventoryOnHand, 0);
                    (received.Item, received.InventoryItem, received.Qty, received.TransactionLine) = (item, item, qty, line);
                }
        // Every second line is the goods arriving in stock.
        var arriving = posting.Lines.Where((x, i) => i % 2 == 1).ToArray();
        var order = database.SingleOrDefault<PurchaseOrder>(PurchaseOrder);
        var location = database.SingleOrDefault<InventoryLocation>(InventoryLocation);
        return posting.Finish(x =>
        {
            x.Supplier = arriving.Contains(x) ? null : supplier;
            x.Contact = supplier?.Name;
            x.GoodsReceipt = this;
            x.PurchaseOrder = order;
            x.InventoryLocation = location;
        });
    }
}
