namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ExpenseClaimsSummary;

/// <summary>The form of an expense claims summary: its period.</summary>
[ProtoBuf.ProtoContract]
internal sealed class ExpenseClaimsSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.ExpenseClaimsSummary>;
