/*
 * Form for a report optimization report that, when its source is a ReportOptimization2, sets that
 * optimization's Key on the report. Any other source, including null, leaves ReportOptimization
 * untouched.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using Object = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

[ProtoContract]
sealed class ReportOptimizationReportForm : NakedVueForm<ReportOptimizationReport>
{
    protected override void OnSource(ReportOptimizationReport form, Object? source)
    {
        if(source is ReportOptimization2 reportOptimization)
            form.ReportOptimization = reportOptimization.Key;
    }
}
