namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the goods receipts that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("3a2a2eac-2f5a-4ded-85af-a60686ea639a")]
public class GoodsReceiptFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
