/*
 * Read-only page for a sales order footer that renders its Markdown through the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesOrders;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("SalesOrder", "Footer", "View")]
class SalesOrderFooterView : FooterView<TwoAccountsWebdotNet.Model.SalesOrderFooter>
{
}
