namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("25a30cd4-23a5-49e6-9669-9341bc878162")]
public class InventoryTransfer : Object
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

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Item;
        [ProtoMember(2)] public decimal? Qty;
    }
}
