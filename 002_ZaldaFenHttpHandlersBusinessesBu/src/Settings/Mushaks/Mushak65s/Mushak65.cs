/*
 * Lists the Mushak65 records stored under the current FileID as a settings table, sorted by
 * Reference. Each row carries a Mushak65Form for editing and a Mushak65View for viewing, both
 * bound to the same FileID and the record's Key. A title button opens a Mushak65Form that has only
 * the FileID set. The table counts as empty whenever no Mushak65 record exists.
 */
using HttpFramework;
using HttpFramework.Html;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ProtoBuf;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

using System.Data;
using System.Net.Http;
using System.Net.Security;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak65s
{
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", nameof(Mushak65s))]
    sealed class Mushak65Form : NakedVueForm<Mushak65>
    {
        /// <summary>
        /// Adds nothing of its own and passes the request straight to NakedVueForm's handling.
        /// </summary>
        public override Task ProcessRequest()
        {
            return base.ProcessRequest();
        }
    }

    [ProtoContract]
    [NamespaceEntry]
    sealed class Mushak65s : Table
    {
        internal override string GetTitle() => Strings.Mushak65s;

        /// <summary>
        /// The tabs argument is ignored, so emptiness depends only on whether any Mushak65 record
        /// is stored.
        /// </summary>
        internal override bool IsEmpty(TabsExtensions.Item[] tabs) => !ApplicationData.Get(FileID).OfType<Mushak65>().Any();

        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[]
        {
                new TitleButton()
                {
                    // The form gets a FileID but no Key, unlike the per-row Edit forms built in
                    // GetRows.
                    Name = Strings.NewMushak65,
                    HttpHandler = new Mushak65Form()
                    {
                        FileID = FileID
                    }
                }
        };

        /// <summary>
        /// The order of these columns must match the order of the Cells built in GetRows, because
        /// each cell fills the column in the same position.
        /// </summary>
        protected override Column[] GetColumns() => new Column[]
        {
                new Column("issuedate")
                {
                    Name = Strings.IssueDate
                },
                 new Column("reference")
                {
                    Name = Strings.Reference
                },
                 new Column("inventorytransfer")
                {
                    Name = Strings.InventoryTransfer
                },
                new Column("description")
                {
                    Name = Strings.Description
                },

        };

        protected override IEnumerable<Row> GetRows()
        {
            // The records are read once into an array, so each row i, with its Edit form, View and
            // cells, refers to the same record os[i].
            var os = ApplicationData.Get(FileID).OfType<Mushak65>().OrderBy(x => x.Reference).ToArray();
            var rows = new Row[os.Length];
            for (var i = 0; i < rows.Length; i++)
            {
                rows[i] = new Row();
                rows[i].Edit = new Mushak65Form()
                {
                    FileID = FileID,
                    Key = os[i].Key
                };
                rows[i].View = new Mushak65View()
                {
                    FileID = FileID,
                    Key = os[i].Key
                };
                // The inventory transfer cell shows the referenced transfer's Reference, and ?.
                // leaves the cell null when the lookup gives null.
                rows[i].Cells = new Cell[]
                    {
                        new Cell
                        {
                            Value = os[i].IssueDate
                        },

                        new Cell
                        {
                            Value = os[i].Reference
                        },

                        new Cell
                        {
                            Value = ApplicationData.Get(FileID).SingleOrDefault<InventoryTransfer>(os[i].InventoryTransfer)?.Reference
                        },
                        new Cell
                        {
                            Value = os[i].Description
                        },
                    };
            }
            return rows;
        }
    }
}
