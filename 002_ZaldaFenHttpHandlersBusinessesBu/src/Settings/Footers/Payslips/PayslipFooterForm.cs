/*
 * Edit form for payslip footers that lists merge tags from payslip columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Payslips;

[ProtoBuf.ProtoContract]
sealed class PayslipFooterForm : FooterForm<TwoAccountsWebdotNet.Model.PayslipFooter, TwoAccountsWebdotNet.Model.Payslip>
{
}
