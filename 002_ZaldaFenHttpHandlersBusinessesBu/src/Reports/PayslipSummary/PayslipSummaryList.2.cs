/*
 * Lists the payslip summaries of one data file as a three-column table of from date, to date and
 * description, sorted by start date. Each row links to an edit form and a view for that record's
 * key. A title button opens a form for a new report. Every handler built here carries the list's
 * FileID, so all of them work against the same file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipSummaryList : Table
    {
        internal override string GetTitle()
        {
            return Strings.PayslipSummary;
        }

        protected override Table.Column[] GetColumns()
        {
            // The three columns here must stay in the same order as the three cells built for each
            // row in GetRows.
            return new Table.Column[3]
            {
                new Table.Column("from")
                {
                    Name = Strings.FromDate,
                    Type = typeof (DateTime)
                },
                new Table.Column("to")
                {
                    Name = Strings.ToDate,
                    Type = typeof (DateTime)
                },
                new Table.Column("description")
                {
                    Name = Strings.Description,
                    Type = typeof (string)
                }
            };
        }

        protected override Table.TitleButton[] GetPrimaryButtons()
        {
            return new Table.TitleButton[1]
            {
                new Table.TitleButton()
                {
                    Name = Strings.NewReport,
                    HttpHandler = (HttpHandler) new PayslipSummaryForm()
                    {
                        FileID = FileID
                    }
                }
            };
        }

        protected override System.Collections.Generic.IEnumerable<Table.Row> GetRows()
        {
            // Takes every object in the file, keeps only payslip summaries, sorts them ascending
            // by FromDate and materializes the rows into an array. OrderBy is stable, so summaries
            // with the same FromDate keep the order in which the file returns them.
            return ((IEnumerable<Table.Row>)((IEnumerable<LanlaToWebdotNet.Model.PayslipSummary>)ApplicationData.Get(FileID).OfType<LanlaToWebdotNet.Model.PayslipSummary>().OrderBy<LanlaToWebdotNet.Model.PayslipSummary, DateTime>((Func<LanlaToWebdotNet.Model.PayslipSummary, DateTime>)(x => x.FromDate))).Select<LanlaToWebdotNet.Model.PayslipSummary, Table.Row>((Func<LanlaToWebdotNet.Model.PayslipSummary, Table.Row>)(x => new Table.Row()
            {
                Edit = ((HttpHandler)new PayslipSummaryForm()
                {
                    FileID = FileID,
                    Key = (Guid?)((LanlaToWebdotNet.Model.Object)x).Key
                }),
                View = (HttpHandler)new PayslipSummaryView()
                {
                    FileID = FileID,
                    Key = ((LanlaToWebdotNet.Model.Object)x).Key
                },
                Cells = new Table.Cell[3]
                {
                    new Table.Cell()
                    {
                        Value = (object) x.FromDate
                    },
                    new Table.Cell()
                    {
                        Value = (object) x.ToDate
                    },
                    new Table.Cell()
                    {
                        Value = (object) x.Description
                    }
                }
            }))).ToArray<Table.Row>();
        }
    }
}
