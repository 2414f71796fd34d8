/*
 * Lists the goods receipts on one purchase order that received one inventory item, with the
 * quantity each receipt took in. InnerGet4 builds the rows as (receipt, summed quantity) pairs and
 * stores them in the context. The column methods then map those rows to date, reference, supplier
 * and quantity. GetEdit and GetView turn each row into a form or view of its receipt.
 */
using Newtonsoft.Json;
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoContract]
    internal sealed class InventoryItemQtyToReceiveTransactions : NakedObjectsWithCustomFields<Tuple<GoodsReceipt, decimal>>
    {
        
        /// <summary>
        /// Compared with each ledger transaction's inventory item key.
        /// </summary>
        [JsonProperty("inventoryItem")]
        [ProtoMember(1)]
        public Guid InventoryItem;

        /// <summary>
        /// Only goods receipts whose PurchaseOrder equals this key are scanned.
        /// </summary>
        [JsonProperty("purchaseOrder")]
        [ProtoMember(2)]
        public Guid PurchaseOrder;

        internal override string GetTitle()
        {
            return Strings.GoodsReceipts;
        }

        protected override void InnerGet4(Context context)
        {

            var database = ApplicationData.Get(FileID);
            // Keeps only transactions with a quantity and no supplier, then sums quantity per
            // receipt. For example, lines of 3 and 2 on one receipt give a single row of 5.
            // Receipts with no matching line get no row.
            var rows = database.OfType<GoodsReceipt>().Where(x => x.PurchaseOrder == PurchaseOrder).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue).Where(x => x.Supplier == null).GroupBy(x => x.GoodsReceipt).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));

            context.Set<Array>(rows.Select(x => new Tuple<GoodsReceipt, decimal>(x.Key, x.Value)).ToArray());
            
            base.InnerGet4(context);

        }

        public override BusinessTemplate[] GetEdit(Tuple<GoodsReceipt, decimal>[] rows)
        {
            // Each opened form or view carries this list's URL as its referrer.
            string referrer = ToUrl();
            return rows.Select(x => new GoodsReceiptForm() { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();
        }

        public override BusinessTemplate[] GetView(Tuple<GoodsReceipt, decimal>[] rows)
        {
            string referrer = ToUrl();
            return rows.Select(x => new GoodsReceiptView() { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();
        }

        [Default,MinWidth,Center,WhitespaceNoWrap]
        public DateTime[] GetDate(Tuple<GoodsReceipt, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.Date).ToArray();
        }


        [Default,PaddedSorting]
        public string[] GetReference(Tuple<GoodsReceipt, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.Reference).ToArray();
        }


        [Default]
        public NamedObject[] GetSupplier(Tuple<GoodsReceipt, decimal>[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // The supplier is looked up by key in the same file, once per row.
            return rows.Select(x => ( database.SingleOrDefault<Supplier>(x.Item1.Supplier))).ToArray();
        }

        [Bold,Default,Center,Sum]
        public decimal[] GetQtyReceived(Tuple<GoodsReceipt, decimal>[] rows)
        {
            // Item2 is the summed quantity from InnerGet4.
            return rows.Select(x => x.Item2).ToArray();
        }


    }
}
