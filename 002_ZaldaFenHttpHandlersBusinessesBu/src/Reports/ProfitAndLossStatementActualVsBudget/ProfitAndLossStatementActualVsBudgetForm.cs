/*
 * Declares the protobuf-serializable edit form for a profit and loss actual-versus-budget report,
 * adding nothing to NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatementActualVsBudget
{
    [ProtoContract]
    internal sealed class ProfitAndLossStatementActualVsBudgetForm : NakedVueForm<TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget>
    {
    }
}
