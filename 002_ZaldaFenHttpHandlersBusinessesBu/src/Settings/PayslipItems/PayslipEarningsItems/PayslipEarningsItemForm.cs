using HttpFramework;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipEarningsItemForm : NakedVueForm<Model.PayslipEarningsItem>
    {
    }
}
