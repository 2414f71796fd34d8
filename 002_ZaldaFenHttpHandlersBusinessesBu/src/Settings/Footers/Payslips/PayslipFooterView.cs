/*
 * Read-only page for a payslip footer that renders its Markdown through the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payslips;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("Payslip", "Footer", "View")]
class PayslipFooterView : FooterView<TwoAccountsWebdotNet.Model.PayslipFooter>
{
}
