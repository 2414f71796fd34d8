/*
 * Settings table of payslip earnings items, built by NakedTable. Only the new-item button label is
 * overridden, to the shared payslip text.
 */
using ProtoBuf;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems
{
    [ProtoContract]
    [NamespaceEntry]
    sealed class PayslipEarningsItems : NakedTable<PayslipEarningsItem>
    {
        internal override string GetButton() => NewPayslipItem;
    }
}
