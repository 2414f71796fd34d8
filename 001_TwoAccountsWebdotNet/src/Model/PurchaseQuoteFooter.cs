namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the purchase quotes that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("20c599ea-1664-4eea-aba6-85ef22887d95")]
public class PurchaseQuoteFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
