/*
 * Lists one business file's saved general ledger summaries as a table, with a New Report button;
 * each row shows its dates and description and links to its form and its view by the record's Key.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary;

/// <summary>The general ledger summaries of the business, oldest period first.</summary>
[ProtoBuf.ProtoContract]
internal sealed class GeneralLedgerSummaryList : Table
{
    internal override string GetTitle() => Strings.GeneralLedgerSummary;

    /// <summary>
    /// Three columns, filled cell for cell in this order by GetRows.
    /// </summary>
    protected override Column[] GetColumns() =>
    [
        new("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
        new("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
        new("description") { Name = Strings.Description, Type = typeof(string) },
    ];

    /// <summary>
    /// The form gets only FileID here, while each row's form also gets the record's Key.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() => [new TitleButton { Name = Strings.NewReport, HttpHandler = new GeneralLedgerSummaryForm { FileID = FileID } }];

    /// <summary>
    /// Summaries that start on the same date keep their stored order, because OrderBy is stable; a
    /// summary without a description gets an empty description cell.
    /// </summary>
    protected override IEnumerable<Row> GetRows() => ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.GeneralLedgerSummary>().OrderBy(x => x.FromDate).Select(x => new Row
    {
        Edit = new GeneralLedgerSummaryForm { FileID = FileID, Key = x.Key },
        View = new GeneralLedgerSummaryView { FileID = FileID, Key = x.Key },
        Cells = [new() { Value = x.FromDate }, new() { Value = x.ToDate }, new() { Value = x.Description }],
    }).ToArray();
}
