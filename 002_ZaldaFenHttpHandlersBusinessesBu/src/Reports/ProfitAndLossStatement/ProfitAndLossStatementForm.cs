/*
 * Gives profit and loss statement reports an edit form whose behaviour comes entirely from
 * NakedVueForm.
 */
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementForm : NakedVueForm<TwoAccountsWebdotNet.Model.ProfitAndLossStatement>
    {
    }
}
