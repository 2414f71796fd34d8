/*
 * Lists the file's saved payslip totals reports as a table sorted by description. Each row shows
 * the earliest period start, the latest period end and the description. Each row's edit and view
 * handlers carry the file ID and the report's key, so both open that same report. The title button
 * opens a form that carries only the file ID, so it starts a new report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipTotalsPerItemAndEmployee
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipTotalsPerItemAndEmployeeList : Table
    {
        internal override string GetTitle()
        {
            return Strings.PayslipTotalsPerItemAndEmployee;
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
                new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
                new Column("description") { Name = Strings.Description, Type = typeof(string) }
            };
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewReport, HttpHandler = new PayslipTotalsPerItemAndEmployeeForm { FileID = FileID } }
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // A report with null or empty Periods shows blank dates, because Min and Max would
            // throw on an empty sequence. Periods spanning days 1–10 and 5–20 show 1 and 20, even
            // when the periods overlap or leave gaps.
            return ApplicationData.Get(FileID).OfType<Model.PayslipTotalsPerItemAndEmployee>().OrderBy(x => x.Description).
                Select(x => new Row
                {
                    Edit = new PayslipTotalsPerItemAndEmployeeForm { FileID = FileID, Key = x.Key },
                    View = new PayslipTotalsPerItemAndEmployeeView { FileID = FileID, Key = x.Key },
                    Cells = new[]
                    {
                        new Cell { Value = x.Periods == null || x.Periods.Length == 0 ? (DateTime?)null : x.Periods.Min(p => p.FromDate) },
                        new Cell { Value = x.Periods == null || x.Periods.Length == 0 ? (DateTime?)null : x.Periods.Max(p => p.ToDate) },
                        new Cell { Value = x.Description }
                    }
                }).
                ToArray();
        }
    }
}
