namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.5: the challan of goods moved between the business's own locations (an inventory transfer).</summary>
[ProtoContract, Guid("13168684-8f6c-4065-af34-d0ba968a8205")]
public class Mushak65 : Object
{
    [ProtoMember(1)] public DateTime IssueDate;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public Guid? InventoryTransfer;
    [ProtoMember(4)] public string Description;
}
