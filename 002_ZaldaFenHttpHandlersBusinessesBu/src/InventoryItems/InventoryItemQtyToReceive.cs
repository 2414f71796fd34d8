/*
 * For the inventory item in InventoryItem, lists each purchase order that orders it or has goods
 * received against it, with the quantity ordered, the quantity received and the quantity still to
 * receive. InnerGet4 reads the data file named by FileID, builds one tuple per purchase order and
 * places the array in the context before calling the base class. Each Get column method then maps
 * the same tuples to one column, so all columns keep the same row order. Edit, view and drill-down
 * links carry the current URL as their referrer.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;
using ZaldaFen.Attributes;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoContract]
    [Guid("d0886576-169e-43fe-ae49-5c1fac151539")]
    [Title("InventoryItems", "QtyToReceive")]
    [TabScreenshot("fa-inventory", "InventoryItems")]
    [ColumnScreenshot("QtyToReceive", 8)]
    [Columns]
    sealed class InventoryItemQtyToReceive : NakedObjectsWithCustomFields<Tuple<PurchaseOrder, decimal, decimal>>
    {
        /// <summary>
        /// The inventory item whose purchase orders are listed, serialized as protobuf member 1 and
        /// JSON name inventoryItem.
        /// </summary>
        [ProtoMember(1)]
        [JsonProperty("inventoryItem")]
        public Guid InventoryItem;

        protected override void InnerGet4(Context context)
        {
            var database = ApplicationData.Get(FileID);

            // Sums this item's quantities across the ledger transactions of every purchase order,
            // keyed by the purchase order object, and skips transactions without a quantity.
            var quantityOnOrders = database.OfType<PurchaseOrder>().SelectMany(x => x.GetGeneralLedgerTransactions(database))
                .Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue).GroupBy(x => x.PurchaseOrderAsTransaction)
                .ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));

            // Sums received quantities per purchase order key, using only goods receipts linked to
            // a purchase order and only their transactions with no supplier set.
            var goodsReceipts = database.OfType<GoodsReceipt>().Where(x => x.PurchaseOrder.HasValue)
                .SelectMany(x => x.GetGeneralLedgerTransactions(database))
                .Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue).Where(x => x.Supplier == null).GroupBy(x => x.GoodsReceipt.PurchaseOrder.Value)
                .ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));

            // Adds a row with zero ordered for a purchase order that has receipts but no ordered
            // quantity of this item, and drops receipts whose purchase order is not found in the
            // file.
            foreach (var goodsReceipt in goodsReceipts)
            {
                var po = database.SingleOrDefault<PurchaseOrder>(goodsReceipt.Key);
                if (po != null && !quantityOnOrders.ContainsKey(po))
                {
                    quantityOnOrders.Add(po, 0);
                }
            }

            // Received defaults to 0 when a purchase order has no receipts, so ordering 10 with
            // nothing received gives (po, 10, 0).
            context.Set<Array>(quantityOnOrders.Select(x => new Tuple<PurchaseOrder, decimal, decimal>(x.Key, x.Value, goodsReceipts.TryGetValue(x.Key.Key, out var v) ? v : 0)).ToArray());
            base.InnerGet4(context);
        }

        public override BusinessTemplate[] GetEdit(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            var referrer = ToUrl();

            return rows.Select(x => new PurchaseOrderForm { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();
        }

        public override BusinessTemplate[] GetView(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            var referrer = ToUrl();

            return rows.Select(x => new PurchaseOrderView { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();
        }

        [Default]
        [MinWidth]
        [NakedObjects.Center]
        [WhitespaceNoWrap]
        public DateTime[] GetDate(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.Date).ToArray();
        }

        [Default]
        [NakedObjectsWithSorting.PaddedSorting]
        public string[] GetPurchaseOrder(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.GetTransactionName()).ToArray();
        }

        [Default]
        public NamedObject[] GetInventoryItem(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            var database = ApplicationData.Get(FileID);

            // Each row shows the same item, which is looked up once per row by its key.
            return rows.Select(x => database.SingleOrDefault<InventoryItem>(InventoryItem)).ToArray();
        }

        [Default]
        public NamedObject[] GetSupplier(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            var database = ApplicationData.Get(FileID);

            return rows.Select(x => database.SingleOrDefault<Supplier>(x.Item1.Supplier)).ToArray();
        }

        [Default]
        [NakedObjects.Center]
        [NakedObjectsWithColumnTotals.Sum]
        public decimal[] GetQtyOnOrder(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item2).ToArray();
        }

        [Default]
        [NakedObjects.Center]
        [NakedObjectsWithColumnTotals.Sum]
        public Tuple<decimal, BusinessTemplate>[] GetQtyReceived(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            var referrer = ToUrl();

            // Pairs the received quantity with a link to the transactions for this item and
            // purchase order.
            return rows.Select(x => new Tuple<decimal, BusinessTemplate>(x.Item3, new InventoryItemQtyToReceiveTransactions { FileID = FileID, InventoryItem = InventoryItem, PurchaseOrder = x.Item1.Key, Referrer = referrer })).ToArray();
        }

        [Default]
        [Bold]
        [NakedObjects.Center]
        [NakedObjectsWithColumnTotals.Sum]
        public decimal[] GetQtyToReceive(Tuple<PurchaseOrder, decimal, decimal>[] rows)
        {
            // Ordered minus received, so 10 - 4 = 6; a receipt with nothing ordered gives 0 - 3 =
            // -3, which means the value can be negative.
            return rows.Select(x => x.Item2 - x.Item3).ToArray();
        }
    }
}
