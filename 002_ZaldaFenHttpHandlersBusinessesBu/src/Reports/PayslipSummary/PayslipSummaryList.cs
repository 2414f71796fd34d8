/*
 * Lists every saved PayslipSummary in the business file as a table of from date, to date and
 * description, sorted by from date. A title button opens an empty PayslipSummaryForm for a new
 * report, and each row links to edit or view its own entry by Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoContract]
    internal sealed class PayslipSummaryList : Table
    {
        internal override string GetTitle() => Strings.PayslipSummary;

        /// <summary>
        /// The column order here must match the cell order built in GetRows: from, to, description.
        /// </summary>
        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("description") { Name = Strings.Description, Type = typeof(string) }
            };
        }

        /// <summary>
        /// The form gets no Key, which separates creating a new report from editing an existing one
        /// in GetRows.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[] { new TitleButton { Name = Strings.NewReport, HttpHandler = new PayslipSummaryForm { FileID = FileID } } };

        protected override IEnumerable<Row> GetRows()
        {
            // OrderBy is stable, so summaries with the same from date keep their stored order.
            // ToArray runs the query once, before the rows are returned.
            return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.PayslipSummary>().OrderBy(x => x.FromDate).Select(x =>
            {
                // Edit and View both carry the summary's Key, so both links resolve to the same
                // saved record.
                return new Row
                {
                    Edit = new PayslipSummaryForm { FileID = FileID, Key = x.Key },
                    View = new PayslipSummaryView { FileID = FileID, Key = x.Key },
                    Cells = new Cell[]
                    {
                        new Cell { Value = x.FromDate },
                        new Cell { Value = x.ToDate },
                        new Cell { Value = x.Description }
                    }
                };
            }).ToArray();
        }
    }
}
