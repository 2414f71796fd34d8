/*
 * Declares a protobuf-serializable account view for trial balance reports that gets all its
 * behaviour from BaseGeneralLedgerAccountView, typed to itself.
 */
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    [ProtoBuf.ProtoContract()]
    internal sealed class TrialBalanceTransactions : BaseGeneralLedgerAccountView<TrialBalanceTransactions>
    {
        
    }
}
