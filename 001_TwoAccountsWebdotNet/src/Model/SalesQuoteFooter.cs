namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the sales quotes that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("4f062f45-6d5d-4b5b-aa86-ebb71d27ce06")]
public class SalesQuoteFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
