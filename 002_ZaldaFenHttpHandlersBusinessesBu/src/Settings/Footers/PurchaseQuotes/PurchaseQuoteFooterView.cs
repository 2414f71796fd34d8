/*
 * Read-only page for a purchase quote footer that renders its Markdown via the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseQuotes;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("PurchaseQuote", "Footer", "View")]
class PurchaseQuoteFooterView : FooterView<TwoAccountsWebdotNet.Model.PurchaseQuoteFooter>
{
}
