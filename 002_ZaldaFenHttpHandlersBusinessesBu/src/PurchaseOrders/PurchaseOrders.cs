/*
 * Supplies the data behind two purchase-order screens. PendingPurchaseOrders feeds a list of
 * recurring purchase orders: each Get method turns the row array into a parallel array of column
 * values, one entry per row in the same order. PurchaseOrderForm pre-fills a purchase order from a
 * supplier key or from a source document. When the source is one of certain sales documents, a
 * credit note or an inventory transfer, the copied lines then lose their discounts and take their
 * items' default purchase prices.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders
{
    [ProtoContract]
    [Guid("3982ffc2-2f69-40ce-8201-d4116ee558f2")]
    internal sealed class PendingPurchaseOrders : NakedObjectsOfPendingRecurringTransactions<RecurringPurchaseOrder>
    {
        [Default]
        [MinWidth]
        [Center]
        [WhitespaceNoWrap]
        [Guid("bbcf0143-f2e6-416f-a3b4-70719ebe8c9c")]
        public DateTime?[] GetNextIssueDate(RecurringPurchaseOrder[] rows)
        {
            // The result has the same length and order as rows, so entry n belongs to row n.
            return rows.Select(x => x.NextIssueDate).ToArray();
        }

        [Default]
        [Guid("d8a8c3a2-8bee-446c-b739-5a0636c4ed54")]
        public string?[] GetSupplier(RecurringPurchaseOrder[] rows)
        {
            var database = TwoAccountsWebdotNet.ApplicationData.Get(FileID);
            // A row whose supplier key matches no Supplier gets a null entry rather than an error,
            // so the column shows blank for that row.
            return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.GetCodeAndName()).ToArray();
        }

        [Default]
        [Guid("88932e9f-af81-4e09-9573-04d1bcae2bcc")]
        public string[] GetDescription(RecurringPurchaseOrder[] rows)
        {
            return rows.Select(x => x.Description).ToArray();
        }
    }

    [ProtoContract]
    internal sealed class PurchaseOrderForm : NakedVueForm<PurchaseOrder>
    {
        [ProtoMember(1)]
        public Guid? Supplier;

        protected override bool CanHaveImage()
        {
            return true;
        }

        protected override void OnSource(PurchaseOrder form, TwoAccountsWebdotNet.Model.Object source)
        {
            // The supplier is applied only to a new order (no Key yet) and only when one was
            // supplied; editing an existing order never changes its supplier here.
            if (!Key.HasValue && Supplier.HasValue)
            {
                form.Supplier = Supplier;
            }

            // Each recognised source type goes through Copy and then has its custom fields
            // converted for a PurchaseOrder; a source of any other type leaves the form as it was.
            PurchaseQuote? purchaseQuote = source as PurchaseQuote;

            if (purchaseQuote is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, purchaseQuote.CustomFields);
            }

            PurchaseOrder? purchaseOrder = source as PurchaseOrder;

            if (purchaseOrder is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, purchaseOrder.CustomFields);
            }

            PurchaseInvoice? purchaseInvoice = source as PurchaseInvoice;

            if (purchaseInvoice is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, purchaseInvoice.CustomFields);
            }

            SalesQuote? salesQuote = source as SalesQuote;

            if (salesQuote is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, salesQuote.CustomFields);
            }

            SalesOrder? salesOrder = source as SalesOrder;

            if (salesOrder is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, salesOrder.CustomFields);
            }

            SalesInvoice? salesInvoice = source as SalesInvoice;

            if (salesInvoice is not null)
            {
                Copy(salesInvoice, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, salesInvoice.CustomFields);
            }

            DebitNote? debitNote = source as DebitNote;

            if (debitNote is not null)
            {
                Copy(debitNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, debitNote.CustomFields);
            }

            CreditNote? creditNote = source as CreditNote;

            if (creditNote is not null)
            {
                Copy(creditNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, creditNote.CustomFields);
            }

            DeliveryNote? deliveryNote = source as DeliveryNote;

            if (deliveryNote is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, deliveryNote.CustomFields);
            }

            GoodsReceipt? goodsReceipt = source as GoodsReceipt;

            if (goodsReceipt is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, goodsReceipt.CustomFields);
            }

            InventoryTransfer? inventoryTransfer = source as InventoryTransfer;

            if (inventoryTransfer is not null)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<PurchaseOrder>(FileID, inventoryTransfer.CustomFields);
            }

            // Repricing runs only for sales quotes, orders and invoices, credit notes and
            // inventory transfers, and only when lines exist; every other source keeps its copied
            // prices and discounts.
            if ((source is not SalesQuote && source is not SalesOrder && source is not SalesInvoice && source is not CreditNote && source is not InventoryTransfer) || form.Lines is null)
            {
                return;
            }

            // Maps item key to default purchase price. Dictionary.Add throws on a repeated key, so
            // an inventory item and a non-inventory item must not share a key.
            Dictionary<Guid, Decimal> dictionary = new();

            // Items whose default purchase price is zero are left out, so lines for them keep the
            // copied price instead of dropping to zero.
            foreach (InventoryItem i in TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<InventoryItem>().Where(x => x.DefaultPurchaseUnitPrice != Decimal.Zero))
            {
                dictionary.Add(i.Key, i.DefaultPurchaseUnitPrice);
            }

            foreach (NonInventoryItem i in TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<NonInventoryItem>().Where(x => x.DefaultPurchaseUnitPrice != Decimal.Zero))
            {
                dictionary.Add(i.Key, i.DefaultPurchaseUnitPrice);
            }

            foreach (PurchaseOrder.Line line in form.Lines)
            {
                // Discounts are cleared on every line, including lines whose price is not
                // replaced.
                line.DiscountAmount = Decimal.Zero;
                line.DiscountPercentage = Decimal.Zero;

                // Example: a line for an item with default purchase price 12.50 gets 12.50; a line
                // with no item, or whose item's default is 0, keeps its copied unit price.
                if (line.Item.HasValue && dictionary.ContainsKey(line.Item.Value))
                {
                    line.PurchaseUnitPrice = dictionary[line.Item.Value];
                }
            }
        }
    }
}
