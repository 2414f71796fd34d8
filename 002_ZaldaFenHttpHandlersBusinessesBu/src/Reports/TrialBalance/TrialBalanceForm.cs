/*
 * Marks a form for Model.TrialBalance as a protobuf contract and gets all its behaviour from
 * NakedVueForm.
 */
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    [ProtoBuf.ProtoContract()]
    internal sealed class TrialBalanceForm : NakedVueForm<Model.TrialBalance>
    {
    }
}
