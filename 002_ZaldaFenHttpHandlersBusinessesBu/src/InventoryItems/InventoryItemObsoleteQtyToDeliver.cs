/*
 * Builds a table of the quantity to deliver to each customer for one inventory item, summed from
 * general ledger entries. Each subtotal links to a second table that lists the entries behind it.
 * Both tables filter the ledger the same way: they skip tax lines, automatic cost-of-goods lines,
 * and entries with no quantity or a zero quantity. The summary passes its FileID, the item key and
 * the customer key into the detail handler it builds. Quantities are negated, so a ledger Qty of
 * -5 reads as 5 to deliver.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoContract]
    sealed class InventoryItemObsoleteQtyToDeliver : Table
    {
        [ProtoMember(1)] public Guid InventoryItem;
        /// <summary>
        /// If the item isn't found, the null-conditional yields null and the title becomes just the
        /// separator and the label.
        /// </summary>
        internal override string? GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode + " — " + Strings.QtyToDeliver;

        protected override Table.Column[] GetColumns() => [
            new("customer") {Name=Strings.Customer},
            new("qtyToDeliver") { Name = Strings.QtyToDeliver, Type = typeof(int), IsBold = true, Sum = true, Banner = true }
        ];

        protected override IEnumerable<Table.Row> GetRows() {
            // Entries without a customer are dropped before grouping, so the null-forgiving
            // Customer key is never null. For each customer, the Qty values are summed and then
            // negated: entries of -5 and +2 give 3.
            var subtotals = new GeneralLedger(FileID)
                .Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue && x.Qty.Value != 0 && x.Customer!=null)
                .GroupBy(x => x.Customer!)
                .Select(x => new Tuple<Customer, decimal>(x.Key, x.Sum(y=>y.Qty!.Value*-1)))
                .ToArray();

            var rows = new List<Table.Row>();

            // The largest quantity to deliver comes first. A customer whose entries net to zero
            // still gets a row.
            foreach (var subtotal in subtotals.OrderByDescending(x=>x.Item2)) {
                Table.Row row = new() {
                    Cells = [
                        new() { Value = subtotal.Item1.Name },
                        new() { Value = subtotal.Item2, HttpHandler = new InventoryItemObsoleteQtyToDeliverTransactions() { FileID = FileID, InventoryItem = InventoryItem, Customer = subtotal.Item1.Key } }
                    ]
                };
                rows.Add(row);
            }
            return rows;
        }
    }
    [ProtoContract]
    sealed class InventoryItemObsoleteQtyToDeliverTransactions : Table
    {
        [ProtoMember(1)] public Guid InventoryItem;
        [ProtoMember(2)] public Guid Customer;
        internal override string? GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<Customer>(Customer)?.NameWithCode;

        protected override Table.Column[] GetColumns() => [
            new("date") { Name=Strings.Date, Type=typeof(DateTime) },
            new("transaction") { Name=Strings.Transaction },
            new("description") {Name=Strings.Description},
            new("qtyToDeliver") { Name = Strings.QtyToDeliver, Type = typeof(int), IsBold = true, Sum = true, Banner = true, Balance = true }
        ];

        protected override IEnumerable<Table.Row> GetRows() {
            var transactions = new GeneralLedger(FileID)
                .Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue && x.Qty.Value != 0 && x.Customer?.Key==Customer)
                .OrderByDescending(x=>x.Date)
                .ThenByDescending(x=>x.Qty!.Value<0)
                .ToArray();

            var rows = new Table.Row[transactions.Length];

            for (var i = 0; i < rows.Length; i += 1) {
                GeneralLedgerTransaction obj = transactions[i];

                Table.Row row = new() {
                    Edit = TransactionViewer.GetEditHandler(FileID, obj.Transaction),
                    View = TransactionViewer.GetViewHandler(FileID, obj.Transaction),
                    Cells = [
                        new() { Value = obj.Date },
                        new() { Value = obj.Transaction.GetTransactionName() },
                        new() { Value=obj.TransactionLine?.GetDescriptionOrNull(obj.Transaction) ?? obj.Transaction.GetDescriptionOrNull()},
                        new() { Value=obj.Qty!.Value*-1, IsFlagged=obj.Qty>0}
                    ]
                };

                rows[i] = row;
            }
            return rows;
        }
    }
}
