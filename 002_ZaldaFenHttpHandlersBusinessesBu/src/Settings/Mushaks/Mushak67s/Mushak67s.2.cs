/*
 * Lists every Mushak67 record of the current file as a table sorted by Reference, with columns for
 * the reference and the customer's name. A primary button opens a blank Mushak67Form for a new
 * record. Each row links to a Mushak67Form for editing and to a Mushak67View for viewing, both
 * keyed by the record's Key.
 */
using TwoAccountsWebdotNet;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s
{
    using Globalization = TwoAccountsWebdotNet.Globalization;
    [ProtoBuf.ProtoContract]
    [NamespaceEntry]
    internal sealed class Mushak67s : Table
    {
        internal override string GetTitle()
        {
            return Globalization.Strings.Mushak67s;
        }

        /// <summary>
        /// The table counts as empty when the file holds no Mushak67 record; the tabs argument is
        /// not consulted.
        /// </summary>
        internal override bool IsEmpty(Extensions.TabsExtensions.Item[] tabs)
        {
            return !ApplicationData.Get(this.FileID).OfType<Model.Mushak67>().Any();
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new()
                {
                    Name = Globalization.Strings.NewMushak67,
                    HttpHandler = new Mushak67Form
                    {
                        FileID = this.FileID
                    },
                },
            };
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                new("reference")
                {
                    Name = Globalization.Strings.Reference,
                },
                new("customer")
                {
                    Name = Globalization.Strings.Customer,
                },
            };
        }

        protected override IEnumerable<Row> GetRows()
        {
            // The sorted records are materialised once so rows can be filled by index, one row per
            // record in the same order.
            var mushak67s = ApplicationData.Get(this.FileID)
                .OfType<Model.Mushak67>()
                .OrderBy(x => x.Reference)
                .ToArray();
            var rows = new Row[mushak67s.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                // The customer cell holds null when the record has no customer or its key is not
                // found, through the null-conditional access.
                rows[i] = new()
                {
                    Edit = new Mushak67Form
                    {
                        FileID = this.FileID,
                        Key = mushak67s[i].Key
                    },
                    View = new Mushak67View
                    {
                        FileID = this.FileID,
                        Key = mushak67s[i].Key
                    },
                    Cells =
                    [
                        new()
                        {
                            Value = mushak67s[i].Reference,
                        },
                        new()
                        {
                            Value = ApplicationData.Get(this.FileID).SingleOrDefault<Model.Customer>(mushak67s[i].Customer)?.Name,
                        },
                    ],
                };
            }

            return rows;
        }
    }
}
