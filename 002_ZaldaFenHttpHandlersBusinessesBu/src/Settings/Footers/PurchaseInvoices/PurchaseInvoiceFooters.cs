/*
 * Lists purchase invoice footers under the PurchaseInvoices tab attribute. The list is titled with
 * the purchase invoice string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseInvoices;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("PurchaseInvoices")]
sealed class PurchaseInvoiceFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.PurchaseInvoiceFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.PurchaseInvoice;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.PurchaseInvoiceFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
