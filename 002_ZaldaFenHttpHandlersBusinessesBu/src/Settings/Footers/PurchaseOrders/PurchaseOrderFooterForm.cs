/*
 * Edit form for purchase order footers that offers merge tags from purchase order columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseOrders;

[ProtoBuf.ProtoContract]
sealed class PurchaseOrderFooterForm : FooterForm<TwoAccountsWebdotNet.Model.PurchaseOrderFooter, TwoAccountsWebdotNet.Model.PurchaseOrder>
{
}
