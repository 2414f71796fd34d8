namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("25a30cd4-23a5-49e6-9669-9341bc878162")]
public class InventoryTransfer : Object
{
    [ProtoMember(1)] public CustomFields CustomFields;
}
