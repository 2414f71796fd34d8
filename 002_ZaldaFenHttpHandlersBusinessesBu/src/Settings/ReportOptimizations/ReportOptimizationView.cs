using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>A report optimization shown over its own period, accounting basis and employee.</summary>
[ProtoContract]
sealed class ReportOptimizationView : BaseReportOptimizationView
{
}
