using LanlaToWebdotNet;
using LanlaToWebdotNet.Extensions;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.HttpData;
using LanlaToWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.IncomesAndExpenses.Expenses;
using ZaldaFen.HttpHandlers.Businesses.Business.IncomesAndExpenses.Incomes;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    /// <summary>
    /// An account transactions view made entirely by the generic base view, with no members of its
    /// own.
    /// </summary>
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementTransactions : BaseGeneralLedgerAccountView<ProfitAndLossStatementTransactions>
    {  
    }
}
