using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>The ledger lines behind a figure of a report optimization's own view.</summary>
[ProtoContract]
sealed class ReportOptimizationTransactions : BaseReportOptimizationTransactions
{
}
