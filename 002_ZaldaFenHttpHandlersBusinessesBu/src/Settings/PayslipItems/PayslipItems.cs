using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    [ProtoBuf.ProtoContract]
    [NamespaceEntry]
    [IfTab("Payslips")]
    [Title("PayslipItems")]
    [SettingsItemScreenshot("fa-tasks-alt", nameof(HttpHandlers.Businesses.Business.Settings.PayslipItems))]
    internal sealed class PayslipItems : NakedNamespaces
    {
    }
}
