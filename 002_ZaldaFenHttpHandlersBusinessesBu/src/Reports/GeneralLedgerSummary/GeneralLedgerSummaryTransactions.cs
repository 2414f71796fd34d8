using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary;

/// <summary>
/// The ledger lines behind a figure of the general ledger summary: the debits of an account in the
/// period, its credits, or both (its net movement). Both accounts' lines are in the period, as the
/// summary's movements are.
/// </summary>
[ProtoBuf.ProtoContract]
internal sealed class GeneralLedgerSummaryTransactions : BaseGeneralLedgerAccountView<GeneralLedgerSummaryTransactions>
{
    [ProtoBuf.ProtoMember(1)] public bool Debits;
    [ProtoBuf.ProtoMember(2)] public bool Credits;

    protected override IEnumerable<GeneralLedgerTransaction> GetTransactions() =>
        base.GetTransactions().Where(x => (Debits && x.BaseAmount > 0) || (Credits && x.BaseAmount < 0));
}
