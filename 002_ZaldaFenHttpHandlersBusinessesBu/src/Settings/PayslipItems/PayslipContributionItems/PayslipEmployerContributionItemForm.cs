using ProtoBuf;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipContributionItems
{
    /// <summary>
    /// Edit form for a contribution item, typed on PayslipContributionItem.
    /// </summary>
    [ProtoContract]
    sealed class PayslipEmployerContributionItemForm : NakedVueForm<PayslipContributionItem>
    {
    }
}
