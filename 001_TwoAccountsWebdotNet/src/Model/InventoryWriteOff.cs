/*
 * Takes stock out of one location. Each line names an item and a quantity.
 * GetGeneralLedgerTransactions turns each usable line into one Inventory on hand entry at the
 * write-off's location, with no amount. Finish then marks the resulting ledger lines with this
 * write-off.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("9aa6d15a-4793-49f9-882a-1bb492fa9598")]
public class InventoryWriteOff : Transaction
{
    /// <summary>
    /// There is an int Obsolete_Reference beside the string Reference. GetReference reads only the
    /// string.
    /// </summary>
    [ProtoMember(1)] public int? Obsolete_Reference;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public DateTime Date;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? InventoryLocation;
    [ProtoMember(6)] public Line[] Lines;
    [ProtoMember(7)] public bool CustomTheme;
    [ProtoMember(8)] public Guid? Theme;

    [ProtoContract]
    public class Line : ITransactionLine
    {
        [ProtoMember(1)] public Guid? Item;
        [ProtoMember(2)] public decimal? Qty;

        /// <summary>
        /// A write-off line has no description, unit price or custom fields, so these
        /// ITransactionLine members all return null.
        /// </summary>
        public string GetLineDescription(Transaction transaction) => null;

        public decimal? GetUnitPrice(Transaction transaction) => null;

        public Dictionary<Guid, string> GetCustomFields() => null;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// For each inventory item written off, its quantity leaving stock at the write-off's location:
    /// a line of no amount whose cost the cost-of-goods-sold calculation works out, and takes to
    /// the inventory write-offs account.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        // The posting gets no currency and no exchange rate.
        var posting = new Posting(database, this, Date, null);
        var location = database.SingleOrDefault<InventoryLocation>(InventoryLocation);
        // A null Lines counts as empty. A line is posted only when SingleOrDefault<InventoryItem>
        // finds a record for its Item and Qty has a value; any other line adds nothing.
        foreach (var line in Lines ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.Item) is { } item && line.Qty.HasValue)
            {
                // The amount is 0 and the quantity is negated. For example, writing off 5 units
                // posts Qty -5 at the location. IsCostOfGoodsSold lets the cost calculation supply
                // the value.
                var stock = posting.Add(AccountKeys.InventoryOnHand, 0);
                (stock.Item, stock.InventoryItem, stock.Qty, stock.InventoryLocation, stock.TransactionLine) = (item, item, -line.Qty, location, line);
                stock.IsCostOfGoodsSold = true;
            }
        // The callback records this write-off on each ledger line Finish passes it.
        return posting.Finish(x => x.InventoryWriteOff = this);
    }
}
