/*
 * Edit form for purchase invoice footers that offers merge tags from purchase invoice columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseInvoices;

[ProtoBuf.ProtoContract]
sealed class PurchaseInvoiceFooterForm : FooterForm<TwoAccountsWebdotNet.Model.PurchaseInvoiceFooter, TwoAccountsWebdotNet.Model.PurchaseInvoice>
{
}
