/*
 * Edit form for sales invoice footers whose merge-tag table comes from sales invoice columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesInvoices;

[ProtoBuf.ProtoContract]
sealed class SalesInvoiceFooterForm : FooterForm<TwoAccountsWebdotNet.Model.SalesInvoiceFooter, TwoAccountsWebdotNet.Model.SalesInvoice>
{
}
