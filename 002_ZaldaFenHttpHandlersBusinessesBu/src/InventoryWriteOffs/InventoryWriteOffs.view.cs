/*
 * Builds the read-only page for a single inventory write-off. It supplies the edit form and the
 * theme, then assembles a ViewData object. The header holds the date, reference and description.
 * The table has one row per written-off inventory item, and the totals come from the remaining
 * ledger lines. The item quantities and amounts are not read from the write-off record itself.
 * They are derived from the general ledger's cost-of-goods-sold calculation, filtered to this
 * write-off's key.
 */
using System;
using System.Linq;
using System.Data;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using Globalization = TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryWriteOffs
{
    [ProtoContract(ImplicitFields=ImplicitFields.AllPublic)]
    internal sealed class InventoryWriteOffView : View<InventoryWriteOff>
    {
        protected override Form GetEditHandler()
        {
            // Passes the same FileID and Key so that the edit form opens the record being viewed.
            return new InventoryWriteOffForm { FileID = FileID, Key = Key };
        }

        protected override Guid GetTheme()
        {
            var o = ApplicationData.Get(FileID).SingleOrDefault<InventoryWriteOff>(Key);
            // Falls back to Guid.Empty in three cases: the record is missing, CustomTheme is off,
            // or no Theme value is set.
            return (o != null) && o.CustomTheme && o.Theme.HasValue ? o.Theme.Value : Guid.Empty;
        }

        protected override View.ViewData GetViewData(InventoryWriteOff o)
        {
            var viewData = new View.ViewData();
            viewData.title = Globalization.Strings.InventoryWriteOff;
            viewData.fields.Add(new View.ViewData.Field() { label = Globalization.Strings.Date, text = o.Date.ToLocalShortDisplayString() });
            viewData.fields.Add(new View.ViewData.Field() { label = Globalization.Strings.Reference, text = o.Reference });
            viewData.description = o.Description;
            viewData.table.columns.Add(new View.ViewData.Column() { label = Globalization.Strings.Qty, align = "center", nowrap = true });
            viewData.table.columns.Add(new View.ViewData.Column() { label = Globalization.Strings.Item });
            viewData.table.columns.Add(new View.ViewData.Column() { label = Globalization.Strings.Amount, align = "right", nowrap = true });
            var database = ApplicationData.Get(FileID);
            var generalLedger = new GeneralLedger(FileID);
            // The cost-of-goods-sold calculation runs over the whole ledger, and only the
            // transactions whose InventoryWriteOff key matches this record are kept.
            var transactions = generalLedger.CalculateInventoryCostOfGoodsSold().Where(x => x.InventoryWriteOff?.Key == o.Key).ToArray();
            // Groups by item, treats a null Qty as 0, and negates both sums for display. For
            // example, lines with Qty -3 and -2 and amounts -30 and -20 give one row showing 5 and
            // 50.
            var inventory = transactions.Where(x => x.InventoryItem != null).GroupBy(x => x.InventoryItem).Select(x => new { InventoryItem = x.Key, Qty = x.Sum(a => a.Qty.GetValueOrDefault()) * -1m, Amount = x.Sum(b => b.BaseAmount) * -1m }).ToArray();
            // Transactions without an item do not appear as table rows; they only feed the totals
            // below.
            var noninventory = transactions.Where(x => x.InventoryItem == null).ToArray();
            var baseCurrency = database.Single<BaseCurrency>();
            foreach (var item in inventory)
            {
                var row = new View.ViewData.Row();
                row.cells.Add(new View.ViewData.Cell() { text = item.Qty.ToNumberString() });
                row.cells.Add(new View.ViewData.Cell() { text = item.InventoryItem.ItemCode + " " + item.InventoryItem.ItemName });
                row.cells.Add(new View.ViewData.Cell() { text = item.Amount.ToCurrencyString(baseCurrency, CurrencySymbol.None) });
                viewData.table.rows.Add(row);
            }
            // Adds one total line per distinct Account, labelled with that Account value and
            // showing the sum of its base amounts with a short currency symbol.
            foreach (var item in noninventory.GroupBy(x => x.Account))
            {
                viewData.table.totals.Add(new View.ViewData.Total() { label = item.Key, text = item.Sum(x => x.BaseAmount).ToCurrencyString(baseCurrency, CurrencySymbol.Short), number = item.Sum(x => x.BaseAmount) });
            }
            // The grand total sums only the non-inventory transactions, so the item row amounts
            // above are not added in. It is the only total with inherit_string set.
            viewData.table.totals.Add(new View.ViewData.Total() { inherit_string = true, label = Globalization.Strings.Total, text = noninventory.Sum(x => x.BaseAmount).ToCurrencyString(baseCurrency, CurrencySymbol.Short), number = noninventory.Sum(x => x.BaseAmount) });
            return viewData;
        }
    }
}
