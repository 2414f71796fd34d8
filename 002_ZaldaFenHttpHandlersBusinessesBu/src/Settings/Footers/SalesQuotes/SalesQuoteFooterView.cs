/*
 * Read-only page for a sales quote footer that renders its Markdown through the shared footer
 * view.
 */
using HttpFramework;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesQuotes;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("SalesQuote", "Footer", "View")]
class SalesQuoteFooterView : FooterView<TwoAccountsWebdotNet.Model.SalesQuoteFooter>
{
}
