namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the inter-account transfers that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("b186db92-562a-4981-a0eb-265ee106a1d7")]
public class InterAccountTransferFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
