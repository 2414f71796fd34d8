/*
 * Report-specific transactions type that adds nothing to BaseReportOptimizationTransactions;
 * ReportOptimizationReportFigures returns it.
 */
using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

[ProtoContract]
sealed class ReportOptimizationReportTransactions : BaseReportOptimizationTransactions
{
}
