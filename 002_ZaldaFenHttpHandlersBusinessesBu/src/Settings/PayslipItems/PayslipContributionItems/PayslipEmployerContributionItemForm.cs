/*
 * Edit form for payslip contribution items, adding nothing to the generic NakedVueForm beyond
 * protobuf serialization.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipContributionItems
{
    [ProtoContract]
    sealed class PayslipEmployerContributionItemForm : NakedVueForm<PayslipContributionItem>
    {
    }
}
