namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the sales invoices that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("6a033340-a33a-48fc-8d5b-68f309bd49b6")]
public class SalesInvoiceFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
