/*
 * Declares a protobuf-serializable general ledger account view for this report, inheriting
 * everything from BaseGeneralLedgerAccountView.
 */
using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatementActualVsBudget
{
    [ProtoContract]
    internal sealed class ProfitAndLossStatementActualVsBudgetTransactions : BaseGeneralLedgerAccountView<ProfitAndLossStatementActualVsBudgetTransactions>
    {
    }
}
