/*
 * Settings table of payslip contribution items, using NakedTable's rows and columns. Its new-item
 * button is labeled with the shared NewPayslipItem text.
 */
using ProtoBuf;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipContributionItems
{
    [ProtoContract]
    [NamespaceEntry]
    sealed class PayslipContributionItems : NakedTable<PayslipContributionItem>
    {
        internal override string GetButton() => NewPayslipItem;
    }
}
