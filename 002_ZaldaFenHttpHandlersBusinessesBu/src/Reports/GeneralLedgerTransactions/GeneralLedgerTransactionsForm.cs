/*
 * Declares a protocol-buffer-serializable form handler for general ledger transactions reports,
 * with all behavior inherited from NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerTransactions
{
    [ProtoContract]
    sealed class GeneralLedgerTransactionsForm : NakedVueForm<TwoAccountsWebdotNet.Model.GeneralLedgerTransactions>
    {
    }
}
