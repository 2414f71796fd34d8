/*
 * Edit form for payslip deduction items, using the generic form unchanged.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipDeductionItems
{
    [ProtoContract]
    sealed class PayslipDeductionItemForm : NakedVueForm<PayslipDeductionItem>
    {
    }
}
