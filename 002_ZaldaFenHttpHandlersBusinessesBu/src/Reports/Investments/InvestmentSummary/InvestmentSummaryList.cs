/*
 * Lists the saved investment summary reports for one file as a table with date and description
 * columns. Each row links to the edit form and to the report view, both carrying the same FileID
 * and Key. The title button opens a blank form for a new report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentSummary;

[ProtoContract]
internal sealed class InvestmentSummaryList : Table
{
    internal override string GetTitle() => Strings.InvestmentSummary;

    protected override Column[] GetColumns() =>
    [
        new Column("date") { Name = Strings.Date, Type = typeof(DateTime) },
        new Column("description") { Name = Strings.Description, Type = typeof(string) }
    ];

    protected override TitleButton[] GetPrimaryButtons() =>
    [
        new TitleButton {Name = Strings.NewReport, HttpHandler = new InvestmentSummaryForm{FileID = FileID}}
    ];

    protected override IEnumerable<Row> GetRows()
    {
        // Reports are sorted oldest first, and the array order becomes the row order.
        var investmentSummaries = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.InvestmentSummary>().OrderBy(x => x.Date).ToArray();

        var rows = new List<Table.Row>();

        foreach (var investmentSummary in investmentSummaries)
        {
            rows.Add(new Row
            {
                Edit = new InvestmentSummaryForm { FileID = FileID, Key = investmentSummary.Key },
                View = new InvestmentSummaryView { FileID = FileID, Key = investmentSummary.Key },
                Cells =
                [
                    new Cell { Value = investmentSummary.Date },
                    new Cell()
                ]
            });
        }


        return rows;
    }
}
