namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in item of the freight paid on what is bought, one a business (keyed by its type).</summary>
[ProtoContract, Guid("4113e702-25b2-4673-b99f-5f26efe31097")]
public class FreightInItem : Object, IItem
{
    [ProtoMember(1)] public string ItemCode;
    [ProtoMember(2)] public string ItemName;

    Guid IItem.Key => Key;

    public string GetNameWithCode() => string.Join(" - ", new[] { ItemCode, ItemName ?? "Freight-in" }.Where(x => !string.IsNullOrWhiteSpace(x)));

    public string GetCode() => ItemCode;
}
