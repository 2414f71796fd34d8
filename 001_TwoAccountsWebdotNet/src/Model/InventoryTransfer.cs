using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("25a30cd4-23a5-49e6-9669-9341bc878162")]
public class InventoryTransfer : Transaction
{
    [ProtoMember(1)] public CustomFields CustomFields;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    /// <summary>Where the goods leave.</summary>
    [ProtoMember(5)] public Guid? InventoryLocation;
    /// <summary>Where the goods arrive.</summary>
    [ProtoMember(6)] public Guid? ToInventoryLocation;
    [ProtoMember(7)] public Line[] Lines;
    [ProtoMember(8)] public bool CustomTheme;
    [ProtoMember(9)] public Guid? Theme;

    [ProtoContract]
    public class Line : ITransactionLine
    {
        [ProtoMember(1)] public Guid? Item;
        [ProtoMember(2)] public decimal? Qty;
        [ProtoMember(3)] public string LineDescription;
        [ProtoMember(4)] public CustomFields CustomFields2;

        public string GetLineDescription(Transaction transaction) => LineDescription;

        public decimal? GetUnitPrice(Transaction transaction) => null;

        public Dictionary<Guid, string> GetCustomFields() => null;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// For each inventory item moved, two lines of its document line: the quantity leaving the
    /// from-location (a movement whose cost the cost-of-goods-sold calculation works out) and the
    /// same quantity arriving at the to-location, which takes that cost. Stock moves, its value stays.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var posting = new Posting(database, this, Date, null);
        var (from, to) = (database.SingleOrDefault<InventoryLocation>(InventoryLocation), database.SingleOrDefault<InventoryLocation>(ToInventoryLocation));
        foreach (var line in Lines ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.Item) is { } item && line.Qty.HasValue)
            {
                var leaving = posting.Add(AccountKeys.InventoryOnHand, 0);
                (leaving.Item, leaving.InventoryItem, leaving.Qty, leaving.InventoryLocation, leaving.TransactionLine) = (item, item, -line.Qty, from, line);
                leaving.IsCostOfGoodsSold = true;
                var arriving = posting.Add(AccountKeys.InventoryOnHand, 0);
                (arriving.Item, arriving.InventoryItem, arriving.Qty, arriving.InventoryLocation, arriving.TransactionLine) = (item, item, line.Qty, to, line);
            }
        return posting.Finish(x => x.InventoryTransfer = this);
    }
}
