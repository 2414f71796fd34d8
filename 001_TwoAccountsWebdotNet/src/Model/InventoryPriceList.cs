namespace TwoAccountsWebdotNet.Model;

/// <summary>A list of inventory items with their sales prices; a sales quote can be made from it.</summary>
[ProtoContract, Guid("adf243a7-08b6-48d2-86a5-f553c1a8894c")]
public class InventoryPriceList : NamedObject
{
    /// <summary>Only the items whose custom field CustomField holds Filter.</summary>
    [ProtoMember(1)] public bool FilterByCustomField;
    [ProtoMember(2)] public Guid? CustomField;
    [ProtoMember(3)] public string Filter;
}
