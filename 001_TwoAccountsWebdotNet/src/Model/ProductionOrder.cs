using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>An order that makes a finished inventory item out of the components of its bill of materials.</summary>
[ProtoContract, Guid("0f6a2d7c-3b1e-4c55-9a84-5d2e7b1c9f40")]
public class ProductionOrder : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? FinishedInventoryItem;
    [ProtoMember(5)] public decimal Qty;
    [ProtoMember(6)] public Line[] BillOfMaterials;

    /// <summary>A component: BillOfMaterials names the inventory item used.</summary>
    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? BillOfMaterials;
        [ProtoMember(2)] public decimal Qty;
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// The components used leaving stock (movements whose cost the cost-of-goods-sold calculation
    /// works out) and the finished item arriving, at no amount until that calculation gives it
    /// the cost of the components.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var posting = new Posting(database, this, Date, null);
        foreach (var line in BillOfMaterials ?? [])
            if (database.SingleOrDefault<InventoryItem>(line?.BillOfMaterials) is { } component)
            {
                var used = posting.Add(AccountKeys.InventoryOnHand, 0);
                (used.Item, used.InventoryItem, used.Qty, used.IsCostOfGoodsSold) = (component, component, -line.Qty, true);
            }
        if (database.SingleOrDefault<InventoryItem>(FinishedInventoryItem) is { } finished)
        {
            var made = posting.Add(AccountKeys.InventoryOnHand, 0);
            (made.Item, made.InventoryItem, made.Qty) = (finished, finished, Qty);
        }
        return posting.Finish(x => { });
    }
}
