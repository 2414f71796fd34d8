namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary;

/// <summary>The form of a general ledger summary: a new one with its options, or one to edit.</summary>
[ProtoBuf.ProtoContract]
internal sealed class GeneralLedgerSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.GeneralLedgerSummary>
{
}
