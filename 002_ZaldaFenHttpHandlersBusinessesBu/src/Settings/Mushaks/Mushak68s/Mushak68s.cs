/*
 * Lists the current file's Mushak68 records as a two-column table showing reference and supplier
 * name. Each row carries an edit form and a view handler bound to the file and that record's key.
 * The title button opens a blank form for a new record.
 */
using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak68s
{
    [ProtoContract]
    [NamespaceEntry]
    sealed class Mushak68s : Table
    {
        internal override string GetTitle() => Strings.Mushak68s;

        /// <summary>
        /// The tabs argument is not consulted: the table counts as empty whenever the file's
        /// database holds no Mushak68 at all.
        /// </summary>
        internal override bool IsEmpty(TabsExtensions.Item[] tabs) => !ApplicationData.Get(FileID).OfType<Mushak68>().Any();

        /// <summary>
        /// The new form has a FileID but no Key, which is what separates creating a record from
        /// editing one.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[] { new TitleButton { Name = TwoAccountsWebdotNet.Globalization.Strings.NewMushak68, HttpHandler = new Mushak68Form() { FileID = FileID } } };

        protected override Column[] GetColumns() => new Column[] { new Column("reference") { Name = TwoAccountsWebdotNet.Globalization.Strings.Reference },
                                                                   new Column("customer") { Name = TwoAccountsWebdotNet.Globalization.Strings.Supplier } };

        protected override IEnumerable<Row> GetRows()
        {
            // Sorting by Reference puts row lp and record lp at the same index, so the handlers
            // and cells built below stay aligned.
            Mushak68[] mushak68s = ApplicationData.Get(FileID).OfType<Mushak68>().OrderBy(x => x.Reference).ToArray();
            Row[] rows = new Row[mushak68s.Length];
            for (int lp = 0; lp < rows.Length; lp++)
            {
                rows[lp] = new Row();
                rows[lp].Edit = new Mushak68Form { FileID = FileID, Key = mushak68s[lp].Key };
                rows[lp].View = new Mushak68View { FileID = FileID, Key = mushak68s[lp].Key };
                // If the supplier lookup yields null, for example because the stored supplier key
                // matches no Supplier, ?. leaves the cell value null instead of throwing.
                rows[lp].Cells = new Cell[] { new Cell { Value = mushak68s[lp].Reference },
                                              new Cell { Value = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(mushak68s[lp].Supplier)?.Name } };
            }
            return rows;
        }
    }
}
