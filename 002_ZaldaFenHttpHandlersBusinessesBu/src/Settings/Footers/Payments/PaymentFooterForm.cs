/*
 * Edit form for payment footers that lists merge tags from payment columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payments;

[ProtoBuf.ProtoContract]
sealed class PaymentFooterForm : FooterForm<TwoAccountsWebdotNet.Model.PaymentFooter, TwoAccountsWebdotNet.Model.Payment>
{
}
