namespace TwoAccountsWebdotNet.Model;

/// <summary>A kit: an item sold as a set of inventory items, named and coded like them.</summary>
[ProtoContract, Guid("435e007e-0aca-401c-babb-d8b2cb62eb75")]
public class InventoryKit : NamedObject, IItem
{
    [ProtoMember(1)] public string ItemCode;
    [ProtoMember(2)] public string UnitName;
    [ProtoMember(3)] public Dictionary<Guid, string> CustomFields;

    Guid IItem.Key => Key;

    public string GetNameWithCode() => GetCodeAndName();

    public string GetCode() => ItemCode;

    public override string GetCodeAndName() => CodeAndName(ItemCode, Name);
}
