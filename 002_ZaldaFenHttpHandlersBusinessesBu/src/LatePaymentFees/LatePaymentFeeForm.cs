/*
 * Provides the edit form for one late payment fee on the generic form base, with image attachment
 * turned on through CanHaveImage.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.LatePaymentFees
{
    [ProtoContract]
    sealed class LatePaymentFeeForm : NakedVueForm<LatePaymentFee>
    {
        protected override bool CanHaveImage()
        {
            return true;
        }
    }
}
