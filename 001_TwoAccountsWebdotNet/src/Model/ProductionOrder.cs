namespace TwoAccountsWebdotNet.Model;

/// <summary>An order that makes a finished inventory item out of the components of its bill of materials.</summary>
[ProtoContract, Guid("0f6a2d7c-3b1e-4c55-9a84-5d2e7b1c9f40")]
public class ProductionOrder : Object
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
}
