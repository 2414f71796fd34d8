using ProtoBuf;
using LanlaToWebdotNet.Model;
using static LanlaToWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerTransactions
{
    /// <summary>
    /// No members of its own; all editing behaviour comes from NakedVueForm for the
    /// GeneralLedgerTransactions model.
    /// </summary>
    [ProtoContract]
    sealed class GeneralLedgerTransactionsForm : NakedVueForm<LanlaToWebdotNet.Model.GeneralLedgerTransactions>
    {
    }
}
