/*
 * Renders a read-only view of an inventory transfer: header fields, a table of lines, and the from
 * and to locations. GetViewData preloads item lookups keyed by item key and decides which optional
 * columns to include. It then adds the cells of each row in the same order as the columns, so they
 * line up. Editing goes through InventoryTransferForm with the same file and key. The theme comes
 * from the transfer only when the transfer opts into a custom one.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers
{
    [ProtoContract]
    internal sealed class InventoryTransferView : View<InventoryTransfer>
    {
        protected override Form GetEditHandler()
        {
            return new InventoryTransferForm { FileID = FileID, Key = Key };
        }

        protected override CopyToOptions GetCopyToOptions()
        {
            // Sets only the SalesAndPurchases copy option.
            return new CopyToOptions { SalesAndPurchases = true };
        }

        protected override Guid GetTheme()
        {
            InventoryTransfer @object = ApplicationData.Get(FileID).SingleOrDefault<InventoryTransfer>(Key);
            // Both the CustomTheme flag and a stored theme are required. Otherwise, including when
            // no transfer is found, Guid.Empty is returned.
            if (@object != null && @object.CustomTheme && @object.Theme.HasValue == true)
                return @object.Theme.Value;
            return Guid.Empty;
        }

        protected override ViewData GetViewData(InventoryTransfer o)
        {
            // Only line custom fields marked for display on views are used, in their configured
            // position order. The same array drives both the header columns and each row's cells.
            ICustomField[] customFields = ApplicationData.Get(FileID).GetCustomFields(typeof(InventoryTransfer.Line)).Where(x => x.DisplayOnView).OrderBy(x => x.Position).ToArray();
            // Items with a non-blank code are kept apart from the full item maps, so the code
            // column and the description fallback use different lookups.
            Dictionary<Guid, InventoryItem> inventoryItemsWithCode = ApplicationData.Get(FileID).OfType<InventoryItem>().Where(x => !string.IsNullOrWhiteSpace(x.ItemCode)).ToDictionary(x => x.Key);
            Dictionary<Guid, NonInventoryItem> nonInventoryItemsWithCode = ApplicationData.Get(FileID).OfType<NonInventoryItem>().Where(x => !string.IsNullOrWhiteSpace(x.Code)).ToDictionary(x => x.Key);
            Dictionary<Guid, InventoryItem> inventoryItems = ApplicationData.Get(FileID).OfType<InventoryItem>().ToDictionary(x => x.Key);
            Dictionary<Guid, NonInventoryItem> nonInventoryItems = ApplicationData.Get(FileID).OfType<NonInventoryItem>().ToDictionary(x => x.Key);

            ViewData v = new ViewData();
            v.title = Strings.InventoryTransfer;
            v.reference = o.Reference;
            v.description = o.Description;

            v.fields.Add(new ViewData.Field { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });

            if (string.IsNullOrWhiteSpace(o.Reference) == false)
                v.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });

            // The code column appears only when at least one line refers to an item that has a
            // code. The quantity column appears only when some line has a nonzero quantity.
            bool includeItemCode = o.Lines.Any(x => x.Item.HasValue == true && (inventoryItemsWithCode.ContainsKey(x.Item.Value) == true || nonInventoryItemsWithCode.ContainsKey(x.Item.Value) == true));
            bool includeQty = o.Lines.Any(x => x.Qty != 0);

            if (includeItemCode == true)
                v.table.columns.Add(new ViewData.Column { label = Strings.Code, nowrap = true });

            v.table.columns.Add(new ViewData.Column { label = Strings.Description });

            foreach (ICustomField customField in customFields)
            {
                string align = null;
                bool nowrap = false;

                // Number fields are right-aligned without wrapping, dates are centred without
                // wrapping, and checkboxes are centred. Other field types keep the defaults.
                if (customField is NumberCustomField)
                {
                    align = "right";
                }

                if (customField is NumberCustomField)
                {
                    nowrap = true;
                }

                if (customField is DateCustomField)
                {
                    align = "center";
                }

                if (customField is DateCustomField)
                {
                    nowrap = true;
                }

                if (customField is CheckboxCustomField)
                {
                    align = "center";
                }

                v.table.columns.Add(new ViewData.Column { label = customField.Name, align = align, nowrap = nowrap });
            }

            if (includeQty == true)
                v.table.columns.Add(new ViewData.Column { label = Strings.Qty, align = "center", nowrap = true });

            foreach (var row in o.Lines)
            {
                ViewData.Row r = new ViewData.Row();

                if (includeItemCode == true)
                {
                    // A line without a coded item still gets an empty cell, so later cells stay
                    // under their columns. Inventory items are checked before non-inventory items.
                    string itemCode = string.Empty;

                    if (row.Item.HasValue == true)
                    {
                        if (inventoryItemsWithCode.ContainsKey(row.Item.Value) == true)
                            itemCode = inventoryItemsWithCode[row.Item.Value].ItemCode;
                        else if (nonInventoryItemsWithCode.ContainsKey(row.Item.Value) == true)
                            itemCode = nonInventoryItemsWithCode[row.Item.Value].Code;
                    }

                    r.cells.Add(new ViewData.Cell { text = itemCode });
                }

                string lineDescription = row.LineDescription;

                // A blank line description falls back to the referenced item's name.
                if (string.IsNullOrWhiteSpace(lineDescription) == true && row.Item.HasValue == true)
                {
                    if (inventoryItems.ContainsKey(row.Item.Value) == true)
                        lineDescription = inventoryItems[row.Item.Value].ItemName;
                    else if (nonInventoryItems.ContainsKey(row.Item.Value) == true)
                        lineDescription = nonInventoryItems[row.Item.Value].Name;
                }

                r.cells.Add(new ViewData.Cell { text = lineDescription });

                foreach (ICustomField customField in customFields)
                {
                    // Values are formatted by type: decimals as numbers, dates as short dates,
                    // strings as they are, true as Yes, and string arrays joined with blanks
                    // removed, so {"A", "", "B"} becomes "A, B". False and other types leave the
                    // text null, while the raw value is still passed.
                    object value = row.CustomFields2?.GetValue(customField);
                    string text = null;

                    if (value is decimal)
                        text = ((decimal)value).ToNumberString();

                    if (value is DateTime)
                        text = ((DateTime)value).ToShortDateString();

                    if (value is string)
                        text = (string)value;

                    bool boolValue;
                    if (value is bool && (boolValue = (bool)value) == true)
                        text = Strings.Yes;

                    string[] options = value as string[];

                    if (options != null && options.Length > 0)
                        text = string.Join(", ", options.Where(x => !string.IsNullOrWhiteSpace(x)));

                    r.cells.Add(new ViewData.Cell { text = text, value = value });
                }

                if (includeQty == true)
                    r.cells.Add(new ViewData.Cell { text = row.Qty.ToNumberString() });

                v.table.rows.Add(r);
            }

            // From and To are shown only when the stored location key matches an existing
            // location.
            Dictionary<Guid, InventoryLocation> locations = ApplicationData.Get(FileID).OfType<InventoryLocation>().ToDictionary(x => x.Key);

            if (o.InventoryLocation.HasValue && locations.ContainsKey(o.InventoryLocation.Value) == true)
                v.custom_fields.Add(new ViewData.CustomField { label = Strings.From, text = locations[o.InventoryLocation.Value].Name });

            if (o.ToInventoryLocation.HasValue && locations.ContainsKey(o.ToInventoryLocation.Value) == true)
                v.custom_fields.Add(new ViewData.CustomField { label = Strings.To, text = locations[o.ToInventoryLocation.Value].Name });

            return v;
        }
    }
}
