/*
 * Shows one business file's saved inventory quantity summaries, which are stored as
 * InventoryQuantityMovement records, as a table with a New Report button; each row links to its
 * form for editing and to its view by Key.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantitySummary;

/// <summary>The saved inventory quantity summaries, by start date, each with its edit and view links.</summary>
[ProtoContract]
sealed class InventoryQuantitySummaryList : Table
{
    internal override string GetTitle() => Strings.InventoryQuantitySummary;

    /// <summary>
    /// Dates come first and the description last, and GetRows writes its cells in the same order.
    /// </summary>
    protected override Column[] GetColumns() =>
    [
        new("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
        new("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
        new("description") { Name = Strings.Description, Type = typeof(string) },
    ];

    /// <summary>
    /// This form has a FileID but no Key; each row's form has both.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() => [new() { Name = Strings.NewReport, HttpHandler = new InventoryQuantitySummaryForm { FileID = FileID } }];

    /// <summary>
    /// Summaries that share a start date keep their stored order, since OrderBy is stable.
    /// </summary>
    protected override IEnumerable<Row> GetRows() =>
        ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.InventoryQuantityMovement>().OrderBy(x => x.FromDate).Select(x => new Row
        {
            Edit = new InventoryQuantitySummaryForm { FileID = FileID, Key = x.Key },
            View = new InventoryQuantitySummaryView { FileID = FileID, Key = x.Key },
            Cells = [new() { Value = x.FromDate }, new() { Value = x.ToDate }, new() { Value = x.Description }],
        }).ToArray();
}
