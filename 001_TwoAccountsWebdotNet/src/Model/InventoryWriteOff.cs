namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("9aa6d15a-4793-49f9-882a-1bb492fa9598")]
public class InventoryWriteOff : Object
{
    [ProtoMember(1)] public int? Obsolete_Reference;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public DateTime Date;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? InventoryLocation;
    [ProtoMember(6)] public Line[] Lines;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Item;
        [ProtoMember(2)] public decimal? Qty;
    }
}
