/*
 * Writes the custom report page's print, e-mail and CSV export buttons by handing this view to
 * shared helpers.
 */
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomReports;

/// <summary>The print, e-mail and export buttons the custom report's page writes.</summary>
internal sealed partial class CustomReportView
{
    /// <summary>
    /// Passes every argument on unchanged, with this view as the page.
    /// </summary>
    void PrintEmailButtons(string emailSubject, string subject, string recipient = null, string body = null, Guid key = default) =>
        BusinessTemplateExtensions.PrintEmailButtons(this, emailSubject, subject, recipient, body, key);

    /// <summary>
    /// The download takes the report title as its name, so a title of Sales gives Sales.csv.
    /// </summary>
    void ExportButton() => DownloadContent.ExportButton(this, GetTitle() + ".csv");
}
