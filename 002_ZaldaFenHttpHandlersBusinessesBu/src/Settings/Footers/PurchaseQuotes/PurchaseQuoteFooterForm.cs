/*
 * Edit form for purchase quote footers that offers merge tags from purchase quote columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseQuotes;

[ProtoBuf.ProtoContract]
sealed class PurchaseQuoteFooterForm : FooterForm<TwoAccountsWebdotNet.Model.PurchaseQuoteFooter, TwoAccountsWebdotNet.Model.PurchaseQuote>
{
}
