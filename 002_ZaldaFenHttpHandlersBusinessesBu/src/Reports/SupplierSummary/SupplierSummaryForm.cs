namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierSummary;

/// <summary>The form of a supplier summary: its period and division.</summary>
[ProtoBuf.ProtoContract]
internal sealed class SupplierSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.SupplierSummary>;
