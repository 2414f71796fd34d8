namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the purchase invoices that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("eb0deed4-6df1-4165-986c-f97297cd26d2")]
public class PurchaseInvoiceFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
