/*
 * Lists the business's report optimizations through the Table base class, which renders the rows,
 * their links and the New button. Rows come from the file's ReportOptimization2 records, sorted by
 * name. Each row carries an edit form, a view and a Reports cell that opens that optimization's
 * report list by key.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>The report optimizations of the business, each with its view, its form and the list of its reports.</summary>
[ProtoContract]
[Attributes.SettingsItemScreenshot("fa-file-chart-line", nameof(ReportOptimizations))]
sealed class ReportOptimizations : Table
{
    internal override string GetTitle() => Strings.ReportOptimizations;

    protected override Column[] GetColumns() =>
    [
        new("name") { Name = Strings.Name },
        new("reports") { Name = Strings.GetPropertyValue("Reports") },
    ];

    /// <summary>
    /// The New form already carries this list's URL as Referrer, so saving it returns here; Table
    /// fills a Referrer only where it is null.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() =>
        [new() { Name = Strings.GetPropertyValue("New"), HttpHandler = new ReportOptimizationForm { FileID = FileID, Referrer = ToUrl() } }];

    /// <summary>
    /// The Reports cell always shows the same word, not a count. The view gets no Referrer here:
    /// Table sets it to this list and gives it the row's position for stepping through.
    /// </summary>
    protected override IEnumerable<Row> GetRows() => ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.ReportOptimization2>().OrderBy(x => x.Name).Select(x => new Row
    {
        Edit = new ReportOptimizationForm { FileID = FileID, Key = x.Key, Referrer = ToUrl() },
        View = new ReportOptimizationView { FileID = FileID, Key = x.Key },
        Cells =
        [
            new() { Value = x.Name },
            new() { Value = Strings.GetPropertyValue("Reports"), HttpHandler = new ReportOptimizationReportList { FileID = FileID, ReportOptimization = x.Key } },
        ],
    }).ToArray();
}
