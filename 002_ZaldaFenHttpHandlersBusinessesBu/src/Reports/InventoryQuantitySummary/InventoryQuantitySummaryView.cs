/*
 * Builds a per-item inventory quantity report: the quantity held before the period, the period's
 * movements split by kind of transaction, and the closing quantity. GetViewModel reads the general
 * ledger twice with the same filters, which keep general ledger transactions that have a quantity
 * and an inventory item and are neither tax nor automatic cost of goods sales entries. The first
 * read covers entries before FromDate and the second covers FromDate to ToDate inclusive. Optional
 * columns appear only when the period holds that transaction type, and each row adds its cells in
 * the same order as the columns. Movement cells link to a transactions view filtered by item,
 * period and kind.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantitySummary
{
    [ProtoContract]
    sealed class InventoryQuantitySummaryView : Report2<InventoryQuantityMovement>
    {
        public override string Name
        {
            get
            {
                return Strings.InventoryQuantitySummary;
            }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new InventoryQuantitySummaryList() { FileID = FileID };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                // Passes Key as well as FileID, so the form opens with this report's identity
                // rather than a new one.
                return new InventoryQuantitySummaryForm() { FileID = FileID, Key = Key };
            }
        }

        public override Report2.ViewModel GetViewModel(InventoryQuantityMovement report)
        {
            Report2.ViewModel viewModel = new Report2.ViewModel();
            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());
            // Sums Qty per item over every qualifying entry dated strictly before FromDate. Each
            // item forms exactly one group, so each lookup key holds a single sum.
            var openingBalances = new GeneralLedger(FileID).Where(x => x.Transaction.IsGeneralLedgerTransaction()).Where(x => x.Date < report.FromDate).Where(x => x.Qty.HasValue).Where(x => !x.IsTaxTransaction).Where(x => !x.IsAutomaticCostOfGoodsSalesTransaction).Where(x => x.InventoryItem != null).GroupBy(x => x.InventoryItem).ToLookup(x => x.Key, x => x.Sum(y => y.Qty.Value));
            // Groups by item, concrete transaction type and IsSale, so one type's sale and
            // non-sale quantities stay separate. ToArray runs the query once, and the loop below
            // filters this array many times.
            var transactions = new GeneralLedger(FileID).Where(x => x.Transaction.IsGeneralLedgerTransaction()).Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate).Where(x => x.Qty.HasValue).Where(x => !x.IsTaxTransaction).Where(x => !x.IsAutomaticCostOfGoodsSalesTransaction).Where(x => x.InventoryItem != null).GroupBy(x => new { x.InventoryItem, TransactionType = x.Transaction.GetType(), x.IsSale }).Select(x => new { x.Key.InventoryItem, x.Key.TransactionType, x.Key.IsSale, Qty = x.Sum(y => y.Qty.Value) }).ToArray();
            // The types are collected across all items, so the optional columns are chosen once
            // for the whole report. An item with no entries of a shown type still gets a zero cell
            // in that column.
            HashSet<Type> showTransactionTypes = new HashSet<Type>(transactions.Select(x => x.TransactionType).Distinct());
            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Opening_balance, NumberStyle = Report2.NumberStyle.Quantity });
            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Purchases, NumberStyle = Report2.NumberStyle.Quantity });
            // The order in which columns are added here must match the order of cells added per
            // row below, or values land under the wrong heading.
            if (showTransactionTypes.Contains(typeof(DebitNote)))
                viewModel.Columns.Add(new Report2.Column() { Name = Strings.DebitNotes, NumberStyle = Report2.NumberStyle.Quantity });
            if (showTransactionTypes.Contains(typeof(ProductionOrder)))
                viewModel.Columns.Add(new Report2.Column() { Name = Strings.ProductionOrders, NumberStyle = Report2.NumberStyle.Quantity });
            if (showTransactionTypes.Contains(typeof(InventoryWriteOff)))
                viewModel.Columns.Add(new Report2.Column() { Name = Strings.InventoryWriteOffs, NumberStyle = Report2.NumberStyle.Quantity });
            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Sales, NumberStyle = Report2.NumberStyle.Quantity });
            if (showTransactionTypes.Contains(typeof(CreditNote)))
                viewModel.Columns.Add(new Report2.Column() { Name = Strings.CreditNote, NumberStyle = Report2.NumberStyle.Quantity });
            if (showTransactionTypes.Contains(typeof(JournalEntry)))
                viewModel.Columns.Add(new Report2.Column() { Name = Strings.JournalEntries, NumberStyle = Report2.NumberStyle.Quantity });
            viewModel.Columns.Add(new Report2.Column() { Name = Strings.Closing_balance, IsBold = true, NumberStyle = Report2.NumberStyle.Quantity });
            // Walks every inventory item in the file, not only those with ledger entries, in
            // NameWithCode order.
            foreach (InventoryItem inventoryItem in ApplicationData.Get(FileID).OfType<InventoryItem>().OrderBy(x => x.NameWithCode))
            {
                // An item with no earlier entries gets an empty lookup sequence, and
                // SingleOrDefault turns that into 0.
                decimal openingBalance = openingBalances[inventoryItem].SingleOrDefault();
                // Purchases are non-sale groups whose type is none of the five types with their
                // own columns.
                decimal purchases = transactions.Where(x => x.InventoryItem == inventoryItem && x.IsSale == false && x.TransactionType != typeof(ProductionOrder) && x.TransactionType != typeof(InventoryWriteOff) && x.TransactionType != typeof(JournalEntry) && x.TransactionType != typeof(DebitNote) && x.TransactionType != typeof(CreditNote)).Sum(x => x.Qty);
                decimal debitNotes = transactions.Where(x => x.InventoryItem == inventoryItem && x.TransactionType == typeof(DebitNote)).Sum(x => x.Qty);
                decimal productionOrders = transactions.Where(x => x.InventoryItem == inventoryItem && x.TransactionType == typeof(ProductionOrder)).Sum(x => x.Qty);
                decimal inventoryWriteOffs = transactions.Where(x => x.InventoryItem == inventoryItem && x.TransactionType == typeof(InventoryWriteOff)).Sum(x => x.Qty);
                decimal journalEntries = transactions.Where(x => x.InventoryItem == inventoryItem && x.TransactionType == typeof(JournalEntry)).Sum(x => x.Qty);
                // Sales are the mirror of purchases: sale groups outside the five dedicated types.
                decimal sales = transactions.Where(x => x.InventoryItem == inventoryItem && x.IsSale == true && x.TransactionType != typeof(ProductionOrder) && x.TransactionType != typeof(InventoryWriteOff) && x.TransactionType != typeof(JournalEntry) && x.TransactionType != typeof(DebitNote) && x.TransactionType != typeof(CreditNote)).Sum(x => x.Qty);
                decimal creditNotes = transactions.Where(x => x.InventoryItem == inventoryItem && x.TransactionType == typeof(CreditNote)).Sum(x => x.Qty);
                // Every period group falls into exactly one movement column, so closing equals
                // opening plus all movement cells. For example, opening 10 with movements of 5 and
                // -3 gives a closing quantity of 12.
                decimal closingBalance = openingBalance + transactions.Where(x => x.InventoryItem == inventoryItem).Sum(x => x.Qty);
                // Keeps the row when the option is off, or when purchases, production orders,
                // write-offs, journal entries or sales is nonzero. An opening balance alone does
                // not keep the row.
                if (!report.ExcludeItemsWithNoMovement || purchases != 0 || productionOrders != 0 || inventoryWriteOffs != 0 || journalEntries != 0 || sales != 0)
                {
                    Report2.SimpleRow row = new Report2.SimpleRow() { Name = inventoryItem.NameWithCode };
                    row.Cells.Add(new Report2.Cell() { Value = openingBalance });
                    // Each movement cell's handler carries the item key, the period and one flag
                    // naming the kind of movement to list.
                    row.Cells.Add(new Report2.Cell() { Value = purchases, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, Purchases = true } });
                    // Uses the same set test as the column headers, so the cell count per row
                    // always equals the column count.
                    if (showTransactionTypes.Contains(typeof(DebitNote)))
                        row.Cells.Add(new Report2.Cell() { Value = debitNotes, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, DebitNotes = true } });
                    if (showTransactionTypes.Contains(typeof(ProductionOrder)))
                        row.Cells.Add(new Report2.Cell() { Value = productionOrders, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, ProductionOrders = true } });
                    if (showTransactionTypes.Contains(typeof(InventoryWriteOff)))
                        row.Cells.Add(new Report2.Cell() { Value = inventoryWriteOffs, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, InventoryWriteOffs = true } });
                    row.Cells.Add(new Report2.Cell() { Value = sales, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, Sales = true } });
                    if (showTransactionTypes.Contains(typeof(CreditNote)))
                        row.Cells.Add(new Report2.Cell() { Value = creditNotes, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, CreditNotes = true } });
                    if (showTransactionTypes.Contains(typeof(JournalEntry)))
                        row.Cells.Add(new Report2.Cell() { Value = journalEntries, HttpHandler = new InventoryQuantitySummaryTransactions() { FileID = FileID, InventoryItem = inventoryItem.Key, From = report.FromDate, To = report.ToDate, JournalEntries = true } });
                    // Closing balance goes last, under the bold column added last.
                    row.Cells.Add(new Report2.Cell() { Value = closingBalance });
                    viewModel.Rows.Add(row);
                }
            }
            // The total row is appended after the item rows, even when the filter left no item
            // rows.
            viewModel.Rows.Add(new Report2.TotalRow());
            return viewModel;
        }
    }
}
