/*
 * Lists the business file's Mushak43 records as a settings table and supplies the form used to
 * create or edit one. Both classes reach the file's data through FileID, which each new handler
 * receives so it addresses the same database. The table overrides give its title, an emptiness
 * test, a single button opening a blank form, four columns and one row per record.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak43s
{
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", "Mushak43s")]
    internal sealed class Mushak43Form : NakedVueForm<Mushak43>
    {
        public override Task ProcessRequest()
        {
            return base.ProcessRequest();
        }
    }

    [ProtoContract]
    [NamespaceEntry]
    internal sealed class Mushak43s : Table
    {
        #region Overrides
        internal override string GetTitle()
        {
            return Strings.Mushak43s;
        }

        internal override bool IsEmpty(TabsExtensions.Item[] tabs)
        {
            // The table counts as empty when the file's database holds no Mushak43 objects; the
            // tabs argument plays no part.
            return !ApplicationData.Get(FileID).OfType<Mushak43>().Any();
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new [] { new TitleButton { Name = Strings.NewMushak43, HttpHandler = new Mushak43Form() { FileID = FileID } } };
        }

        protected override Column[] GetColumns()
        {
            // Column order must match the cell order built in GetRows.
            return new[] { new Column("issuedate") { Name = Strings.IssueDate }, new Column("reference") { Name = Strings.Reference }, new Column("description") { Name = Strings.Description }, new Column("finisheditem") { Name = Strings.FinishedInventoryItem } };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // OrderBy is stable, so records with equal issue dates keep their database order.
            Mushak43[] rows = ApplicationData.Get(FileID).OfType<Mushak43>().OrderBy(x => x.IssueDate).ToArray();
            Row[] results = new Row[rows.Length];
            for (int i = 0; i < results.Length; i++)
            {
                Database database = ApplicationData.Get(FileID);
                results[i] = new Row();
                // Edit and view handlers carry the row's Key so each opens this record.
                results[i].Edit = new Mushak43Form() { FileID = FileID, Key = rows[i].Key };
                results[i].View = new Mushak43View() { FileID = FileID, Key = rows[i].Key };
                // If the finished item lookup returns null, the cell value is null.
                results[i].Cells = new [] { new Cell { Value = rows[i].IssueDate }, new Cell { Value = rows[i].Reference }, new Cell { Value = rows[i].Description }, new Cell { Value = database.SingleOrDefault<InventoryItem>(rows[i].FinishedInventoryItem)?.ItemName } };
            }
            return results;
        }
        #endregion
    }
}
