/*
 * Read-only page for a purchase order footer that renders its Markdown via the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseOrders;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("PurchaseOrder", "Footer", "View")]
class PurchaseOrderFooterView : FooterView<TwoAccountsWebdotNet.Model.PurchaseOrderFooter>
{
}
