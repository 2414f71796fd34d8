/*
 * Read-only page for a sales invoice footer that shows its Markdown Content as HTML via the shared
 * view.
 */
using HttpFramework;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesInvoices;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("SalesInvoice", "Footer", "View")]
sealed class SalesInvoiceFooterView : FooterView<TwoAccountsWebdotNet.Model.SalesInvoiceFooter>
{
}
