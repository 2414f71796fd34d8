/*
 * Gives profit and loss statements a transactions view whose behaviour comes wholly from
 * BaseGeneralLedgerAccountView, typed over itself.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementTransactions : BaseGeneralLedgerAccountView<ProfitAndLossStatementTransactions>
    {  
    }
}
