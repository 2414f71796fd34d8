/*
 * Builds the table that lists a business's Mushak67 records, sorted by their reference, under a
 * button that creates a new one. Each row shows the record's reference and its customer's name.
 * Each row also links to an edit form and to a printable view, both keyed by the same FileID and
 * Key.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Engines;
using TwoAccountsWebdotNet.Engines.Query;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Login;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Properties;
using ZaldaFen.Attributes;
using AngleSharp;
using Sentry;
using HttpFramework;
using ZaldaFen;
using ClosedXML.Excel;
using static TwoAccountsWebdotNet.Engines.InventoryQuantityEngine;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s
{
    [ProtoContract, NamespaceEntry]
    sealed class Mushak67s : Table
    {
        internal override string GetTitle()
        {
            return TwoAccountsWebdotNet.Globalization.Strings.Mushak67s;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton
                {
                     // The new form gets only the FileID and no Key, so it opens as a blank
                     // record.
                     Name = TwoAccountsWebdotNet.Globalization.Strings.NewMushak67,
                     HttpHandler = new Mushak67Form
                     {
                          FileID = this.FileID
                     }
                }
            };
        }

        protected override Column[] GetColumns()
        {
            List<Column> columns = new List<Column>();
            columns.Add(new Column("reference")
            {
                Name = Strings.Reference
            });
            columns.Add(new Column("customer")
            {
                Name = Strings.Customer
            });
            return columns.ToArray();
        }

        protected override IEnumerable<Row> GetRows()
        {
            List<Row> rows = new List<Row>();
            // Ordering by Reference fixes the row order. Records with equal references keep
            // whatever order the data source gives them.
            Mushak67[] mushak67s = ApplicationData.Get(this.FileID).OfType<Mushak67>().OrderBy(x => x.Reference).ToArray();
            foreach (var mushak67 in mushak67s)
            {
                var row = new Row();
                // Edit and View point at the same record, so a change to how the Key is carried
                // must be made in both.
                row.Edit = new Mushak67Form()
                {
                    FileID = this.FileID,
                    Key = mushak67.Key
                };
                row.View = new Mushak67View()
                {
                    FileID = this.FileID,
                    Key = mushak67.Key
                };
                List<Cell> cells = new List<Cell>();
                cells.Add(new Cell { Value = mushak67.Reference });
                // The customer is looked up by the stored key on every row. If there is no
                // customer, or no matching one, `?.Name` yields null and the cell is blank rather
                // than throwing.
                cells.Add(new Cell { Value = ApplicationData.Get(FileID).SingleOrDefault<Customer>(mushak67.Customer)?.Name });
                row.Cells = cells.ToArray();
                rows.Add(row);
            }
            return rows;
        }
    }
}
