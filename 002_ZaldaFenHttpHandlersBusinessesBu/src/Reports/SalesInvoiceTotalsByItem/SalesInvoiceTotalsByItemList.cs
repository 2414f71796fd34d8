/*
 * Lists the SalesInvoiceTotalsByItem records stored for one business file as a table, sorted by
 * description. GetPrimaryButtons offers a form carrying only FileID for creating a report. GetRows
 * builds one row per record, links its edit and view handlers through the record's Key, and fills
 * three cells in the same order that GetColumns declares: from date, to date, description.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByItem
{
    [ProtoContract]
    internal sealed class SalesInvoiceTotalsByItemList : Table
    {
        internal override string GetTitle()
        {
            return Strings.SalesInvoiceTotalsByItem;
        }

        protected override Table.TitleButton[] GetPrimaryButtons()
        {
            // Unlike the per-row edit handlers, this form gets no Key, which matches the NewReport
            // button label.
            return new Table.TitleButton[] { new Table.TitleButton() { Name = Strings.NewReport, HttpHandler = new SalesInvoiceTotalsByItemForm() { FileID = this.FileID } } };
        }

        protected override Table.Column[] GetColumns()
        {
            // Cells in GetRows are positional arrays, so any reordering here must be mirrored in
            // the cell order there.
            return new Table.Column[]
            {
                new Table.Column("from")
                {
                    Name = Strings.FromDate,
                    Type= typeof(System.DateTime),
                },
                new Table.Column("to")
                {
                    Name = Strings.ToDate,
                    Type= typeof(System.DateTime),
                },
                new Table.Column("description")
                {
                    Name = Strings.Description,
                },
            };
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            // Sorting by Description fixes the row order, and ToArray materialises the query so
            // the row array can be sized from its Length.
            var objects = ApplicationData.Get(this.FileID).OfType<TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByItem>().OrderBy(x => x.Description).ToArray();

            var rows = new Table.Row[objects.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var reports = objects[i];

                rows[i] = new Table.Row();
                // Edit and View share the record's Key, so both open the same stored report.
                rows[i].Edit = new SalesInvoiceTotalsByItemForm() { FileID = FileID, Key = reports.Key };
                rows[i].View = new SalesInvoiceTotalsByItemView() { FileID = FileID, Key = reports.Key };

                // The From and To cells show the earliest start and the latest end across all
                // periods. A report with no periods would make Min or Max throw.
                // A report saved with no periods still lists, so it can be opened to add one.
                rows[i].Cells = new Table.Cell[] { new Table.Cell() { Value = reports.Periods?.Min(p => (DateTime?)p.FromDate) }, new Table.Cell() { Value = reports.Periods?.Max(p => (DateTime?)p.ToDate) }, new Table.Cell() { Value = reports.Description } };
            }

            return rows;
        }
    }
}
