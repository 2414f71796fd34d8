namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the payments that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("79325744-4dbe-47de-a973-77e9b1b910ec")]
public class PaymentFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
