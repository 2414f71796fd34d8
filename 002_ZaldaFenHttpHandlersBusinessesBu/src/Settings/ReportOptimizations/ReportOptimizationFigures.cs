using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>A figure of a report optimization's own view, taken apart.</summary>
[ProtoContract]
sealed class ReportOptimizationFigures : BaseReportOptimizationFigures
{
}
