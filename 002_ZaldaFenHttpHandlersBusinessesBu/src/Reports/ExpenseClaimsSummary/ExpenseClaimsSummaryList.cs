/*
 * Lists one business file's saved expense claims summaries, oldest start date first, with a New
 * Report button; each row links to its form for editing and to its view, both found by the
 * record's Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ExpenseClaimsSummary;

/// <summary>The saved expense claims summaries, by start date.</summary>
[ProtoBuf.ProtoContract]
internal sealed class ExpenseClaimsSummaryList : Table
{
    internal override string GetTitle() => Strings.ExpenseClaimsSummary;

    /// <summary>
    /// The ids from and to key the two date columns, and GetRows fills its cells in the same order.
    /// </summary>
    protected override Column[] GetColumns() =>
    [
        new("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
        new("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
    ];

    /// <summary>
    /// The new form carries FileID but no Key, unlike the forms the rows link to.
    /// </summary>
    protected override TitleButton[] GetPrimaryButtons() => [new() { Name = Strings.NewReport, HttpHandler = new ExpenseClaimsSummaryForm { FileID = FileID } }];

    /// <summary>
    /// Summaries with the same start date keep their stored order, since OrderBy is stable.
    /// </summary>
    protected override IEnumerable<Row> GetRows() => ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.ExpenseClaimsSummary>()
        .OrderBy(x => x.FromDate)
        .Select(x => new Row
        {
            Edit = new ExpenseClaimsSummaryForm { FileID = FileID, Key = x.Key },
            View = new ExpenseClaimsSummaryView { FileID = FileID, Key = x.Key },
            Cells = [new() { Value = x.FromDate }, new() { Value = x.ToDate }]
        }).ToArray();
}
