/*
 * Shows the saved supplier summary reports of one file as a table, ordered by start date. The
 * primary button opens a SupplierSummaryForm with no Key, while each row opens the same form for
 * editing, or a SupplierSummaryView, keyed by that report's Key. Each handler is given this list's
 * FileID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierSummary
{
    [ProtoBuf.ProtoContract]
    internal sealed class SupplierSummaryList : Table
    {

        internal override string GetTitle()
        {
            return Strings.SupplierSummary;
        }

        protected override Column[] GetColumns()
        {
            // The order of these columns must match the order of the cells built in GetRows,
            // because cells are matched to columns by position.
            return new[]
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
                new Column("division")
                {
                    Name = Strings.Division,
                    Type = typeof(string),
                    IsOptional = true
                },
                new Column("description")
                {
                    Name = null,
                    Type = typeof(string)
                },
            };
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton
                {
                    Name = Strings.NewReport,
                    HttpHandler = new SupplierSummaryForm
                    {
                        FileID = this.FileID
                    }
                }
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // Reports are sorted by FromDate in ascending order, so older periods are listed
            // first.
            var reports = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.SupplierSummary>().OrderBy(x => x.FromDate);

            return reports.Select(x => new Row()
            {
                Edit = new SupplierSummaryForm
                {
                    FileID = FileID,
                    Key = x.Key
                },
                View = new SupplierSummaryView
                {
                    FileID = FileID,
                    Key = x.Key
                },
                Cells = new Cell[]
                {
                    new Cell() { Value = x.FromDate },
                    new Cell() { Value = x.ToDate },
                    new Cell() { Value = ApplicationData.Get(FileID).SingleOrDefault<Division>(x.Division)?.Name },
                    new Cell() { Value = string.Empty },
                }
            }).ToArray();
        }
    }
}
