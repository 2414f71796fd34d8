/*
 * Figures handler for report optimization reports whose only addition is returning a
 * ReportOptimizationReportTransactions as its transactions handler.
 */
using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

[ProtoContract]
sealed class ReportOptimizationReportFigures : BaseReportOptimizationFigures
{
    protected override BaseReportOptimizationTransactions GetTransactionsHandler()
    => new ReportOptimizationReportTransactions();
}
