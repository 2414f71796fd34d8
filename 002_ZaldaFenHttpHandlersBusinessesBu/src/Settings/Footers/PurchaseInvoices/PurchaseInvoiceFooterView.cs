/*
 * Read-only page for a purchase invoice footer that shows its Markdown Content as HTML via the
 * shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseInvoices;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("PurchaseInvoice", "Footer", "View")]
class PurchaseInvoiceFooterView : FooterView<TwoAccountsWebdotNet.Model.PurchaseInvoiceFooter>
{
}
