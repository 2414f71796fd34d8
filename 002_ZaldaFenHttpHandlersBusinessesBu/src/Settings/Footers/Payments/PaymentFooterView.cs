/*
 * Read-only page for a payment footer that renders its Markdown via the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payments;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("Payment", "Footer", "View")]
class PaymentFooterView : FooterView<TwoAccountsWebdotNet.Model.PaymentFooter>
{
}
