/*
 * Read-only page for a receipt footer that renders its Markdown through the shared footer view.
 */
using HttpFramework;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Receipts;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("Receipt", "Footer", "View")]
class ReceiptFooterView : FooterView<TwoAccountsWebdotNet.Model.ReceiptFooter>
{
}
