/*
 * Lists the file's division exception reports as a table with from, to and description columns,
 * sorted by start date. Every row links to DivisionExceptionReportForm for editing and to
 * DivisionExceptionReportView for viewing, and both links carry this table's FileID and the
 * record's Key. The single primary button opens the form with no Key.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport
{
    using System;
    using System.Linq;
    using global::ProtoBuf;
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Globalization;
    using TwoAccountsWebdotNet.Model;

    [global::ProtoBuf.ProtoContract]
    internal sealed class DivisionExceptionReportList : Table
    {
        internal override string GetTitle()
        {
            return Strings.DivisionExceptionReport;
        }

        /// <summary>
        /// Column order must match the cell order built in GetRows: from, to, description.
        /// </summary>
        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("description") { Name = Strings.Description, Type = typeof(string) },
            };
        }

        /// <summary>
        /// The form gets only FileID and no Key, unlike the row links in GetRows, which also pass
        /// the record's Key.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton { Name = Strings.NewReport, HttpHandler = new DivisionExceptionReportForm { FileID = this.FileID } },
            };
        }

        protected override System.Collections.Generic.IEnumerable<Row> GetRows()
        {
            // Reads every object stored under FileID, keeps only DivisionExceptionReport records
            // and orders them ascending by FromDate; ToArray builds the rows at once, so each call
            // produces a fresh array.
            return ApplicationData
               .Get(this.FileID)
               .OfType<TwoAccountsWebdotNet.Model.DivisionExceptionReport>()
               .OrderBy(x => x.FromDate)
               .Select(x => new Row
               {
                   Edit = new DivisionExceptionReportForm { FileID = this.FileID, Key = x.Key },
                   View = new DivisionExceptionReportView { FileID = this.FileID, Key = x.Key },
                   Cells = new Cell[]
                   {
                       new Cell { Value = x.FromDate },
                       new Cell { Value = x.ToDate },
                       new Cell { Value = x.Description },
                   },
               }).ToArray();
        }
    }
}
