/*
 * Lists a file's capital accounts summary reports as a table titled with the localized report
 * name. GetRows takes every CapitalAccountsSummary in the file's application data and orders them
 * by start date. Each report becomes a row of from, to, title and description cells, with edit and
 * view handlers that carry the file and the report's key. The primary button opens a form for a
 * new report in the same file.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Globalization.CodeGenerator;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    [ProtoContract]
    [GenerateTranslatableStrings(true)]
    internal sealed class CapitalAccountsSummaryList : Table
    {
        internal override string GetTitle() => Strings.CapitalAccountsSummary;

        protected override Column[] GetColumns() => new[]
        {
            new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
            new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
            new Column("title") { Name = Strings.Title, Type = typeof(string) },
            new Column("description") { Name = Strings.Description, Type = typeof(string) }
        };

        protected override TitleButton[] GetPrimaryButtons() => new[]
        {
            new TitleButton
            {
                Name = Strings.NewReport, HttpHandler = new CapitalAccountsSummaryForm { FileID = FileID }
            }
        };

        /// <summary>
        /// The cells follow GetColumns: four columns in, four cells out, in the same order.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<Row> GetRows() =>
            ApplicationData
                .Get(FileID)
                .OfType<TwoAccountsWebdotNet.Model.CapitalAccountsSummary>()
                .OrderBy(x => x.FromDate)
                .Select(x => new Row
                {
                    Edit = new CapitalAccountsSummaryForm { FileID = FileID, Key = x.Key },
                    View = new CapitalAccountsSummaryView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.FromDate },
                        new Cell { Value = x.ToDate },
                        new Cell { Value = x.Title },
                        new Cell { Value = x.Description }
                    }
                }).ToArray();
    }
}
