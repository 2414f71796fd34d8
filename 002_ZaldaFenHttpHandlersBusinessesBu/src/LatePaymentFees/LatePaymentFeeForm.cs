using ProtoBuf;
using LanlaToWebdotNet;
using LanlaToWebdotNet.FormControl;
using LanlaToWebdotNet.Messaging;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Query.GeneralLedger;
using ZaldaFen.Api.V1;
using HomeScreen = LanlaToWebdotNet.Model.HomeScreen;

namespace ZaldaFen.HttpHandlers.Businesses.Business.LatePaymentFees
{
    /// <summary>
    /// Edit form for one late payment fee; it allows an attached image.
    /// </summary>
    [ProtoContract]
    sealed class LatePaymentFeeForm : NakedVueForm<LatePaymentFee>
    {
        protected override bool CanHaveImage()
        {
            return true;
        }
    }
}
