/*
 * Lists the general ledger lines that move one inventory item, so each row is a dated quantity
 * change. InnerGet4 gathers transactions from the file's database and expands each into ledger
 * lines. It keeps the lines that belong to the item in InventoryItem and carry a quantity, then
 * stores them in the context, newest first. The Get column methods each take one value from that
 * same row array. GetEdit and GetView build one form or view per row from the row's source
 * transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using GeneralLedger = TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoContract]
    [
     NakedObjects.Guid("c675be56-2a49-4135-84d6-169f05072f1f"),
     TwoAccountsWebdotNet.Attributes.Title("InventoryItems", "QtyOnHand"),
     ZaldaFen.Attributes.TabScreenshot("fa-inventory", "InventoryItems"),
     ZaldaFen.Attributes.ColumnScreenshot("QtyOnHand", 52),
     TwoAccountsWebdotNet.Attributes.Columns,
     ZaldaFen.Attributes.AdvancedQuery(
       columns: new [] { "InventoryLocation", "QtyOnHand" },
       description: null,
       filter: null,
       filters: new [] { "InventoryLocation" }
     )
    ]
    internal sealed class InventoryItemQtyOnHand : NakedObjectsWithCustomFields<GeneralLedger.GeneralLedgerTransaction>
    {
        // Key of the item whose lines are listed, serialized as protobuf member 1 and JSON name
        // inventoryItem. A line with no inventory item yields a null key, which never equals this
        // Guid.
        [ProtoMember(1), JsonProperty("inventoryItem")]
        public Guid InventoryItem;

        protected override void InnerGet4(Context context)
        {
            var database = ApplicationData.Get(FileID);

            var rows = new List<GeneralLedger.GeneralLedgerTransaction>();

            var transactions = new List<Transaction>();

            transactions.AddRange(database.OfType<JournalEntry>());
            transactions.AddRange(database.OfType<Payment>());
            transactions.AddRange(database.OfType<Receipt>());
            transactions.AddRange(database.OfType<ExpenseClaim>());
            // Sales and purchase invoices tied to an order are left out here. Movements for
            // ordered goods come instead from the order-linked goods receipts and delivery notes
            // added further down.
            transactions.AddRange(database.OfType<SalesInvoice>().Where(x => !x.SalesOrder.HasValue));
            transactions.AddRange(database.OfType<PurchaseInvoice>().Where(x => !x.PurchaseOrder.HasValue));
            transactions.AddRange(database.OfType<DebitNote>());
            transactions.AddRange(database.OfType<CreditNote>());
            transactions.AddRange(database.OfType<InventoryWriteOff>());
            transactions.AddRange(database.OfType<ProductionOrder>());

            // Tax lines and automatic cost of goods sold lines are dropped. The Qty.HasValue test
            // keeps only lines that carry a quantity.
            rows.AddRange(transactions.SelectMany(x => x.GetGeneralLedgerTransactions(database))
              .Where(
                x => !x.IsTaxTransaction
                && !x.IsAutomaticCostOfGoodsSalesTransaction
                && x.InventoryItem?.Key == InventoryItem
                && x.Qty.HasValue));

            // For goods receipts linked to a purchase order, only lines with no supplier are kept.
            // The delivery note block below applies the same rule using the customer.
            rows.AddRange(database.OfType<GoodsReceipt>().Where(x => x.PurchaseOrder.HasValue)
              .SelectMany(x => x.GetGeneralLedgerTransactions(database))
              .Where(
                x => x.InventoryItem?.Key == InventoryItem
                && x.Supplier == null
                && x.Qty.HasValue));

            rows.AddRange(database.OfType<DeliveryNote>().Where(x => x.SalesOrder.HasValue)
              .SelectMany(x => x.GetGeneralLedgerTransactions(database))
              .Where(
                x => x.InventoryItem?.Key == InventoryItem
                && x.Customer == null
                && x.Qty.HasValue));
            // Rows are sorted newest first and placed in the context before the base call runs.
            context.Set<Array>(rows.OrderByDescending(x => x.Date).ToArray());

            base.InnerGet4(context);
        }

        // Builds one edit form per row from the row's source transaction, computing the referrer
        // URL once for all rows. Two rows from the same transaction each get their own form.
        public override BusinessTemplate[] GetEdit(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            var referrer = ToUrl();

            var forms = rows.Select(x => ZaldaFen.HttpHandlers.Businesses.Business.Form.GetEdit(x.Transaction, FileID, referrer)).ToArray();

            return forms;
        }

        public override BusinessTemplate[] GetView(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            var referrer = ToUrl();

            var views = rows.Select(x => BaseView.GetView(x.Transaction, FileID, referrer)).ToArray();

            return views;
        }

        [
         NakedObjects.Default, 
         NakedObjects.MinWidth, 
         NakedObjects.Center,
         NakedObjects.WhitespaceNoWrap,
         NakedObjects.Guid("7bb33273-d87f-4140-8c87-5baafe66d2f1")
        ]
        public DateTime[] GetDate(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            return rows.Select(x => x.Date).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Guid("6b886eeb-1299-48bd-82eb-0f35c84fee2f")
        ]
        public string[] GetTransaction(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            // Each column method keeps the input order, so index i in every column refers to the
            // same row.
            return rows.Select(x => x.Transaction.GetTransactionName()).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Guid("3c43842f-ff1a-4a77-99ed-3ac7c278c819")
        ]
        public NamedObject[] GetCustomer(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => x.Customer).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Guid("6c5d6d8a-316a-4528-a7a4-790a6664c3a1")
        ]
        public NamedObject[] GetInventoryItem(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => x.InventoryItem).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Guid("1fd1adec-56d8-4617-be6f-21e88ee1d5bc")
        ]
        public NamedObject[] GetSupplier(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => x.Supplier).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Guid("36612846-88e4-4550-afcd-007e0744f822")
        ]
        public NamedObject[] GetInventoryLocation(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            return rows.Select(x => x.InventoryLocation).ToArray();
        }

        [
         NakedObjects.Default,
         NakedObjects.Bold,
         NakedObjects.Right, 
         NakedObjectsWithColumnTotals.Sum,
         NakedObjectsWithRunningTotals.RunningTotal,
         NakedObjects.Guid("b1e4a399-77e1-4b8f-a6af-7e3e7995acb2")
        ]
        public decimal[] GetQtyOnHand(GeneralLedger.GeneralLedgerTransaction[] rows)
        {
            ApplicationData.Get(FileID);

            // Every row built by InnerGet4 passed a Qty.HasValue filter, so Value does not throw
            // for those rows.
            return rows.Select(x => x.Qty.Value).ToArray();
        }
    }
}
