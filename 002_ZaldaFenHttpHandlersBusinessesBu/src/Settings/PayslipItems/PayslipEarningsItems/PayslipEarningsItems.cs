using ProtoBuf;
using ZaldaFen.Attributes;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Model;
using static LanlaToWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems
{
    /// <summary>
    /// List of payslip earnings items; the create button reuses the shared NewPayslipItem label.
    /// </summary>
    [ProtoContract]
    [NamespaceEntry]
    sealed class PayslipEarningsItems : NakedTable<PayslipEarningsItem>
    {
        internal override string GetButton() => NewPayslipItem;
    }
}
