/*
 * Lists every receipts and payments summary stored in the file identified by FileID as a table
 * with from, to and description columns. Each row links to an edit form and a view, both keyed by
 * the summary's Key. The title button opens a form for the same file with no Key set. GetRows
 * calls ToArray, so the file's data is read and sorted at the moment GetRows is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;
using ApplicationData = TwoAccountsWebdotNet.ApplicationData;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReceiptsAndPaymentsSummary;

[ProtoContract]
sealed class ReceiptsAndPaymentsSummaryList : Table
{
    internal override string? GetTitle()
    => Strings.ReceiptsAndPaymentsSummary;

    /// <summary>
    /// Each row built in GetRows supplies its cells in this same order: from, to, description.
    /// </summary>
    protected override Column[] GetColumns()
    => new[]
    {
        new Column("from")
        {
            Name = Strings.FromDate,
            Type = typeof(DateTime)
        },
        new Column("to")
        {
            Name = Strings.ToDate,
            Type = typeof(DateTime)
        },
        new Column("description")
        {
            Name = Strings.Description,
            Type = typeof(string)
        }
    };

    protected override TitleButton[] GetPrimaryButtons()
    => new TitleButton[]
    {
        new()
        {
            // Unlike the Edit form on each row, this form gets only FileID and no Key.
            Name = Strings.NewReport,
            HttpHandler = new ReceiptsAndPaymentsSummaryForm
            {
                FileID = FileID
            }
        }
    };

    /// <summary>
    /// Sorted by the earliest period start date. Summaries with null Periods sort first, because
    /// null orders before any date.
    /// </summary>
    protected override IEnumerable<Row> GetRows()
    => ApplicationData.Get(FileID)
        .OfType<TwoAccountsWebdotNet.Model.ReceiptsAndPaymentsSummary>()
        .OrderBy(x => x.Periods is { } p ? p.Min(y => y.FromDate) : (DateTime?)null)
        .Select(x => new Row
        {
            Edit = new ReceiptsAndPaymentsSummaryForm
            {
                FileID = FileID,
                Key = x.Key
            },
            View = new ReceiptsAndPaymentsSummaryView
            {
                FileID = FileID,
                Key = x.Key
            },
            Cells = new Cell[]
            {
                new()
                {
                    // The from cell is the earliest period start and the to cell is the latest
                    // period end, so two periods covering months one to three and four to six show
                    // month one's start and month six's end. A null Periods leaves both cells
                    // empty.
                    Value = x.Periods == null ? null : x.Periods.Min(p => p.FromDate)
                },
                new()
                {
                    Value = x.Periods == null ? null : x.Periods.Max(p => p.ToDate)
                },
                new()
                {
                    Value = x.Description
                }
            }
        })
        .ToArray();
}
