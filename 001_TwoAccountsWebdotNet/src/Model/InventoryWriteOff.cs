namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("9aa6d15a-4793-49f9-882a-1bb492fa9598")]
public class InventoryWriteOff : Object
{
    [ProtoMember(1)] public int? Obsolete_Reference;
    [ProtoMember(2)] public string Reference;
}
