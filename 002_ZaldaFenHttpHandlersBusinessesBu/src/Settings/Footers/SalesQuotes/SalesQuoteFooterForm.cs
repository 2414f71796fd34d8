/*
 * Edit form for sales quote footers that offers merge tags from sales quote columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesQuotes;

[ProtoBuf.ProtoContract]
sealed class SalesQuoteFooterForm : FooterForm<TwoAccountsWebdotNet.Model.SalesQuoteFooter, TwoAccountsWebdotNet.Model.SalesQuote>
{
}
