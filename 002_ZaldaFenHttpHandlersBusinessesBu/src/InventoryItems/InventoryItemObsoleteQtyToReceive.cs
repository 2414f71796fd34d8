/*
 * Builds a table of the quantity to receive from each supplier for one inventory item, summed from
 * general ledger entries. Each subtotal links to a detail table of the entries behind it. Both
 * tables apply the same filter: no tax lines or automatic cost-of-goods lines, a supplier must be
 * set, and the quantity must be nonzero. The summary hands its FileID, the item key and the
 * supplier key to the detail handler. Unlike the delivery tables, Qty keeps its own sign: entries
 * of 10 and -4 give 6 to receive.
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
    sealed class InventoryItemObsoleteQtyToReceive : Table
    {
        [ProtoMember(1)] public Guid InventoryItem;
        /// <summary>
        /// A missing item makes the null-conditional yield null, which leaves only the separator
        /// and the label.
        /// </summary>
        internal override string? GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode + " — " + Strings.QtyToReceive;

        protected override Table.Column[] GetColumns() => [
            new("supplier") {Name=Strings.Supplier},
            new("qtyToReceive") { Name = Strings.QtyToReceive, Type = typeof(int), IsBold = true, Sum = true, Banner = true }
        ];

        protected override IEnumerable<Table.Row> GetRows() {
            var suppliers = ApplicationData.Get(FileID).OfType<Supplier>().ToDictionary(x => x.Key);

            // Entries without a supplier are filtered out before grouping, so the Supplier key is
            // never null. Each group's Qty values are summed without negation.
            var subtotals = new GeneralLedger(FileID)
                .Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem?.Key == InventoryItem && x.Supplier != null && x.Qty.HasValue && x.Qty.Value != 0)
                .GroupBy(x => x.Supplier!)
                .Select(x => new Tuple<Supplier, decimal>(x.Key, x.Sum(y => y.Qty!.Value)))
                .ToArray();

            var rows = new List<Table.Row>();

            // The highest quantity to receive comes first. Suppliers whose entries net to zero
            // still keep a row.
            foreach (var subtotal in subtotals.OrderByDescending(x => x.Item2)) {
                Table.Row row = new() {
                    Cells = [
                        new() { Value = subtotal.Item1.Name },
                        new() { Value = subtotal.Item2, HttpHandler = new InventoryItemObsoleteQtyToReceiveTransactions() { FileID = FileID, Supplier = subtotal.Item1.Key, InventoryItem = InventoryItem } }
                    ]
                };
                rows.Add(row);
            }
            return rows;
        }
    }
    [ProtoContract]
    sealed class InventoryItemObsoleteQtyToReceiveTransactions : Table
    {
        [ProtoMember(1)] public Guid InventoryItem;
        [ProtoMember(2)] public Guid Supplier;
        internal override string? GetTitle() => ApplicationData.Get(FileID)?.SingleOrDefault<Supplier>(Supplier)?.NameWithCode;

        protected override Table.Column[] GetColumns() => [
            new("date") { Name=Strings.Date, Type=typeof(DateTime) },
            new("transaction") { Name=Strings.Transaction },
            new("description") {Name=Strings.Description},
            new("qtyToReceive") { Name = Strings.QtyToReceive, Type = typeof(int), IsBold = true, Sum = true, Banner = true, Balance = true }
        ];

        protected override IEnumerable<Table.Row> GetRows() {
            var transactions = new GeneralLedger(FileID)
                .Where(x => !x.IsTaxTransaction && !x.IsAutomaticCostOfGoodsSalesTransaction && x.InventoryItem?.Key == InventoryItem && x.Supplier?.Key==Supplier && x.Qty.HasValue && x.Qty.Value!=0)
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
                        new() { Value=obj.Qty!.Value, IsFlagged=obj.Qty.Value<0}
                    ]
                };

                rows[i] = row;
            }
            return rows;
        }
    }
}
