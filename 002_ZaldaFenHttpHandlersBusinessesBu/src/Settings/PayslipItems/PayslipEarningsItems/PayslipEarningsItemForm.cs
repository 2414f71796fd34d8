using HttpFramework;
using HttpFramework.Native;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Attributes;
using ZaldaFen.HttpHandlers.Views;
using LanlaToWebdotNet.Model;
using ZaldaFen.Attributes.FieldAttributes;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Users;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipEarningsItemForm : NakedVueForm<Model.PayslipEarningsItem>
    {
    }
}
