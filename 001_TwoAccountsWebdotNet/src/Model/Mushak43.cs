namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// Mushak 4.3, the input-output coefficient (price declaration) of a finished item: the materials
/// of its bill with their wastage, the direct and indirect expenses and the expected profit.
/// </summary>
[ProtoContract, Guid("3da8cb6a-41b5-4924-8436-21a4dd4e282e")]
public class Mushak43 : Object
{
    [ProtoMember(1)] public DateTime IssueDate;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? FinishedInventoryItem;
    /// <summary>The date of the first delivery of the goods, printed when FirstDeliveryDateOfGoods.</summary>
    [ProtoMember(5)] public bool FirstDeliveryDateOfGoods;
    [ProtoMember(6)] public DateTime Date;
    // The lines start empty, not null: storage gives back no lines for an empty list, and the view reads each list.
    [ProtoMember(7)] public BillOfMaterialsLine[] BillOfMaterials = [];
    [ProtoMember(8)] public ExpenseLine[] DirectExpenseItems = [];
    [ProtoMember(9)] public ExpenseLine[] IndirectExpenseItems = [];
    [ProtoMember(10)] public decimal ExpectedProfit;

    /// <summary>A material: BillOfMaterials names the inventory item, DamagedQty what of Qty is wasted.</summary>
    [ProtoContract]
    public class BillOfMaterialsLine
    {
        [ProtoMember(1)] public Guid? BillOfMaterials;
        [ProtoMember(2)] public decimal Qty;
        [ProtoMember(3)] public decimal DamagedQty;
    }

    [ProtoContract]
    public class ExpenseLine
    {
        [ProtoMember(1)] public Guid? Account;
        [ProtoMember(2)] public decimal Amount;
    }
}
