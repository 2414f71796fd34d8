using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b0199d3c-00d1-4aba-8a93-a02cfd09f001")]
public class DeliveryNote : Transaction
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(2)] public DateTime DeliveryDate;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? Customer;
    [ProtoMember(6)] public string DeliveryAddress;
    [ProtoMember(7)] public Guid? SalesOrder;
    [ProtoMember(8)] public Guid? SalesInvoice;
    /// <summary>The order's number when no sales order is linked.</summary>
    [ProtoMember(9)] public string OrderNumber;
    [ProtoMember(10)] public string InvoiceNumber;
    [ProtoMember(11)] public Guid? InventoryLocation;
    [ProtoMember(12)] public Line[] Lines;
    [ProtoMember(13)] public CustomFields CustomFields;
    [ProtoMember(14)] public bool HasLineNumber;
    [ProtoMember(15)] public bool HasDeliveryNoteCustomTitle;
    [ProtoMember(16)] public string DeliveryNoteCustomTitle;
    [ProtoMember(17)] public bool HasDeliveryNoteCustomTheme;
    [ProtoMember(18)] public Guid? DeliveryNoteCustomTheme;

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
    /// Two lines of no amount for each inventory item delivered: one of the customer, its quantity
    /// positive (an invoice of the item posts it negative, and an order it is for negative, so the
    /// sums give what is left to invoice and to deliver), and the goods leaving stock at the note's
    /// location, of no customer, its quantity negative.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Customer>(Customer);
        var posting = new Posting(database, this, DeliveryDate, customer?.Currency);
        foreach (var line in Lines ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.Item) is { } item && line.Qty.HasValue)
                foreach (var qty in new[] { line.Qty, -line.Qty })
                {
                    var delivered = posting.Add(AccountKeys.InventoryOnHand, 0);
                    (delivered.Item, delivered.InventoryItem, delivered.Qty, delivered.TransactionLine) = (item, item, qty, line);
                }
        // Every second line is the goods leaving stock.
        var leaving = posting.Lines.Where((x, i) => i % 2 == 1).ToArray();
        var order = database.SingleOrDefault<SalesOrder>(SalesOrder);
        var location = database.SingleOrDefault<InventoryLocation>(InventoryLocation);
        return posting.Finish(x =>
        {
            x.Customer = leaving.Contains(x) ? null : customer;
            x.Contact = customer?.Name;
            x.SalesOrder = order;
            x.DeliveryNote = this;
            x.InventoryLocation = location;
        });
    }
}
