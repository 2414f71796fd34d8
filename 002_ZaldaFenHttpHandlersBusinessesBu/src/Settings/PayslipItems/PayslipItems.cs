using LanlaToWebdotNet;
using LanlaToWebdotNet.Attributes;
using LanlaToWebdotNet.Globalization;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions.TabsExtensions;
using ZaldaFen.HttpHandlers.Views.Settings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    [ProtoBuf.ProtoContract]
    [NamespaceEntry]
    [IfTab("Payslips")]
    [Title("PayslipItems")]
    [SettingsItemScreenshot("fa-tasks-alt", nameof(Businesses.Business.Settings.PayslipItems))]
    internal sealed class PayslipItems : NakedNamespaces
    {
    }
}
