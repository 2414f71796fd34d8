/*
 * Lists a file's billable time summary reports as a table titled with the localized report name.
 * GetRows takes every BillableTimeSummary in the file's application data, orders them by start
 * date, and turns each into a row of from, to and description cells. Each row carries edit and
 * view handlers keyed to that report. The primary button opens a form for a new report in the same
 * file.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Globalization.CodeGenerator;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BillableTimeSummary
{
    [ProtoContract]
    [GenerateTranslatableStrings(true)]
    internal sealed class BillableTimeSummaryList : Table
    {
        internal override string GetTitle() => Strings.BillableTimeSummary;

        /// <summary>
        /// GetRows must add its cells in this same order, from date then to date then description,
        /// or values land under the wrong heading.
        /// </summary>
        protected override Column[] GetColumns() => new[]
        {
            new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
            new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
            new Column("description") { Name = Strings.Description, Type = typeof(string) }
        };

        protected override TitleButton[] GetPrimaryButtons() => new[]
        {
            new TitleButton
            {
                // Unlike the row edit handlers, no Key is set here.
                Name = Strings.NewReport, HttpHandler = new BillableTimeSummaryForm { FileID = FileID }
            }
        };

        protected override System.Collections.Generic.IEnumerable<Row> GetRows() =>
            ApplicationData
                .Get(FileID)
                .OfType<TwoAccountsWebdotNet.Model.BillableTimeSummary>()
                .OrderBy(x => x.FromDate)
                .Select(x => new Row
                {
                    Edit = new BillableTimeSummaryForm { FileID = FileID, Key = x.Key },
                    View = new BillableTimeSummaryView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.FromDate },
                        new Cell { Value = x.ToDate },
                        new Cell { Value = x.Description }
                    }
                }).ToArray();
    }
}
