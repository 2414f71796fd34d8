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
    /// One line of no amount for each inventory item received, its quantity negative for the
    /// supplier: a purchase invoice of the item posts it positive, and an order it is for
    /// positive, so the sums give what is left to receive.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, Date, supplier?.Currency);
        foreach (var line in Lines ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.Item) is { } item && line.Qty.HasValue)
            {
                var received = posting.Add(AccountKeys.InventoryOnHand, 0);
                received.Item = received.InventoryItem = item;
                received.Qty = -line.Qty;
                received.TransactionLine = line;
            }
        var order = database.SingleOrDefault<PurchaseOrder>(PurchaseOrder);
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            x.Contact = supplier?.Name;
            x.GoodsReceipt = this;
            x.PurchaseOrder = order;
        });
    }
}
