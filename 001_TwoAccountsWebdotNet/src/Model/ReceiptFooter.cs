namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the receipts that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("7cfb527b-a7d5-4bec-be5e-b7c0ddb2eb7c")]
public class ReceiptFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
