/*
 * Builds the settings table listing every Mushak62 entry of the current file, sorted by start
 * date. The title button opens a blank Mushak62Form for the same FileID, while each row links to a
 * Mushak62Form and a Mushak62View carrying that entry's Key. Item names are resolved by looking up
 * the entry's Item key among inventory items, kits, non-inventory items and the freight-in item.
 */
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.InventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.NonInventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.InventoryKits;
using ProtoBuf;
using System;
using ZaldaFen.HttpHandlers.Businesses.Business.Inventory.FreightInItems;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s
{
    [ProtoContract, NamespaceEntry]
    sealed class Mushak62s : Table
    {
        internal override string GetTitle() => Strings.Mushak62s;

        /// <summary>
        /// The form gets only FileID and no Key, which separates creating an entry from editing an
        /// existing row.
        /// </summary>
        protected override TitleButton[] GetPrimaryButtons() =>
        [
            new()
            {
                Name = Strings.NewMushak62,
                HttpHandler = new Mushak62Form()
                {
                    FileID = FileID
                }
            }
        ];

        /// <summary>
        /// Cell order in GetRows must match this column order, so a new column needs a cell in the
        /// same position.
        /// </summary>
        protected override Column[] GetColumns() =>
        [
            new ("from") { Name = Strings.FromDate },
            new ("to") { Name = Strings.ToDate },
            new ("itemname") { Name = Strings.ItemName },
            new ("description") { Name = Strings.Description }
        ];

        protected override System.Collections.Generic.IEnumerable<Row> GetRows()
        {
            // Sorted ascending by FromDate, so the oldest period comes first, and the array length
            // fixes the row count.
            var mushak62s = ApplicationData.Get(FileID).OfType<Mushak62>().OrderBy(x => x.FromDate).ToArray();
            var rows = new Row[mushak62s.Length];
            for (int i = 0; i < rows.Length; i++)
            {
                var db = ApplicationData.Get(FileID);
                var inventoryItem = db.SingleOrDefault<InventoryItem>(mushak62s[i].Item);
                var nonInventoryItem = db.SingleOrDefault<NonInventoryItem>(mushak62s[i].Item);
                var inventoryKit = db.SingleOrDefault<InventoryKit>(mushak62s[i].Item);
                // Freight-in is matched only when Item equals this fixed key, and then the file's
                // single FreightInItem is used; otherwise this is null.
                var freightInItem = mushak62s[i].Item != new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? null : db.Single<FreightInItem>();
                // The item cell takes the first non-null name in the order inventory item, kit,
                // non-inventory item, freight-in, and is null when none matches.
                rows[i] = new()
                {
                    Edit = new Mushak62Form
                    {
                        FileID = FileID,
                        Key = mushak62s[i].Key
                    },
                    View = new Mushak62View
                    {
                        FileID = FileID,
                        Key = mushak62s[i].Key
                    },
                    Cells =
                    [
                        new() { Value = mushak62s[i].FromDate },
                        new() { Value = mushak62s[i].ToDate },
                        new() { Value = inventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freightInItem?.GetNameWithCode() },
                        new() { Value = mushak62s[i].Description }
                    ]
                };
            }

            return rows;
        }
    }
}
