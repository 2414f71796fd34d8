/*
 * Shows one report optimization report, found by FileID and Key, and gives the base view its edit,
 * clone and figures handlers. GetReport copies the stored report's dates, accounting method and
 * employee into a Report. GetReportOptimization finds the optimization that report belongs to.
 */
using ProtoBuf;
using ApplicationData = TwoAccountsWebdotNet.ApplicationData;
using ReportOptimizationReport = TwoAccountsWebdotNet.Model.ReportOptimizationReport;
using ReportOptimization2 = TwoAccountsWebdotNet.Model.ReportOptimization2;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

[ProtoContract]
sealed class ReportOptimizationReportView : BaseReportOptimizationView
{
    protected override Form GetEditHandler()
    => new ReportOptimizationReportForm
    {
        FileID = FileID,
        Key = Key
    };

    /// <summary>
    /// Sets Clone to this report's Key, where the edit handler sets Key.
    /// </summary>
    protected override Form GetCloneHandler()
    => new ReportOptimizationReportForm
    {
        FileID = FileID,
        Clone = Key
    };

    protected override BaseReportOptimizationFigures GetFiguresHandler()
    => new ReportOptimizationReportFigures();

    protected override Report GetReport()
    {
        Report report = new();
        ReportOptimizationReport? value = ApplicationData.Get(FileID).SingleOrDefault<ReportOptimizationReport>(Key);

        // When no report matches Key, the new Report is returned with its default values, not
        // null.
        if(value != null)
        {
            report.FromDate = value.FromDate;
            report.ToDate = value.ToDate;
            report.AccountingBasis = value.AccountingMethod;
            report.Employee = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Employee>(value.Employee);
        }

        return report;
    }
    
    /// <summary>
    /// A missing report makes the argument null, and that null is passed to GetReportOptimization2.
    /// </summary>
    protected override ReportOptimization2? GetReportOptimization()
    => ApplicationData.Get(FileID).GetReportOptimization2(ApplicationData.Get(FileID).SingleOrDefault<ReportOptimizationReport>(Key)?.ReportOptimization);
}
