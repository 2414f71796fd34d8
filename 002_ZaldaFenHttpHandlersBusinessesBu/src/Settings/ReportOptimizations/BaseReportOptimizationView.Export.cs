namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>The print, e-mail and export buttons the report optimization's page writes.</summary>
abstract partial class BaseReportOptimizationView
{
    void PrintEmailButtons(string emailSubject, string subject, string recipient = null, string body = null, Guid key = default) =>
        BusinessTemplateExtensions.PrintEmailButtons(this, emailSubject, subject, recipient, body, key);

    void ExportButton() => DownloadContent.ExportButton(this, GetTitle() + ".csv");
}
