/*
 * Edit form for sales order footers that lists merge tags drawn from sales order columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesOrders;

[ProtoBuf.ProtoContract]
sealed class SalesOrderFooterForm : FooterForm<TwoAccountsWebdotNet.Model.SalesOrderFooter, TwoAccountsWebdotNet.Model.SalesOrder>
{
}
