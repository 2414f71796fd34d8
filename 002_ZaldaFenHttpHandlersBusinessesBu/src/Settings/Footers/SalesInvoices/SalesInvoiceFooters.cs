/*
 * Lists sales invoice footers under the SalesInvoices tab attribute. The list is titled with the
 * sales invoice string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesInvoices;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("SalesInvoices")]
sealed class SalesInvoiceFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.SalesInvoiceFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.SalesInvoice;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.SalesInvoiceFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
