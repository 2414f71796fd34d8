/*
 * Prefills a new sales invoice form from another record. OnSource does nothing once Key has a
 * value. Otherwise it first takes the customer and billing address from the Customer field. It
 * then copies any recognised source document into the form, converting its custom fields to the
 * sales invoice set. For purchase-side, debit note and inventory transfer sources, it clears line
 * discounts and applies item default sales prices. For a customer source, it builds lines from
 * that customer's positive inventory on hand.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Web = TwoAccountsWebdotNet;
using ProtoBuf;
using HttpFramework;
using Microsoft.AspNetCore.Http;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices
{
    [ProtoContract]
    internal sealed class SalesInvoiceForm : NakedVueForm<Web.Model.SalesInvoice>
    {
        /// <summary>
        /// Protobuf member 1. When the lookup in OnSource finds no customer for this value, the
        /// customer default step is skipped.
        /// </summary>
        [ProtoMember(1)]
        public Guid? Customer;

        protected override bool CanHaveImage()
        {
            return true;
        }

        protected override void OnSource (Web.Model.SalesInvoice form, Web.Model.Object source)
        {
            // Having a Key is treated as editing a saved invoice, so none of the defaults below
            // are applied.
            if (Key.HasValue) return;

            //default far-side customer from near-side customer
            var customer = Web.ApplicationData.Get(FileID).SingleOrDefault<Web.Model.Customer>(Customer);
            if (customer is not null)
            {
                // These values are set before any source copy below, so whatever Copy later writes
                // to the same fields replaces them.
                form.Customer = customer.Key;
                form.BillingAddress = customer.BillingAddress;
            }

            //from PurchaseQuote
            if (source is Web.Model.PurchaseQuote purchaseQuote)
            {
                Copy(source, form);
                // Custom fields are rebuilt for the SalesInvoice type within FileID, not taken
                // over from the source as they are. Every source branch below repeats this step
                // after its Copy.
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, purchaseQuote.CustomFields);
            }

            //from PurchaseOrder
            if (source is Web.Model.PurchaseOrder purchaseOrder)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, purchaseOrder.CustomFields);
            }

            //from PurchaseInvoice
            if (source is Web.Model.PurchaseInvoice purchaseInvoice)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, purchaseInvoice.CustomFields);
            }

            //from SalesQuote
            if (source is Web.Model.SalesQuote salesQuote)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, salesQuote.CustomFields);
            }

            //from SalesOrder
            if (source is Web.Model.SalesOrder salesOrder)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, salesOrder.CustomFields);
            }

            //from SalesInvoice
            if (source is Web.Model.SalesInvoice salesInvoice)
            {
                Copy(salesInvoice, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, salesInvoice.CustomFields);
            }

            //from DebitNote
            if (source is Web.Model.DebitNote debitNote)
            {
                Copy(debitNote, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, debitNote.CustomFields);
            }

            //from CreditNote
            if (source is Web.Model.CreditNote creditNote)
            {
                Copy(creditNote, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, creditNote.CustomFields);
            }

            //from DeliveryNote
            if (source is Web.Model.DeliveryNote deliveryNote)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, deliveryNote.CustomFields);
            }

            //from GoodsReceipt
            if (source is Web.Model.GoodsReceipt goodsReceipt)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, goodsReceipt.CustomFields);
            }

            //from InventoryTransfer
            if (source is Web.Model.InventoryTransfer inventoryTransfer)
            {
                Copy(source, form);
                form.CustomFields = Web.Query.CustomFieldExtensions.CopyCustomFields<Web.Model.SalesInvoice>(FileID, inventoryTransfer.CustomFields);
            }

            //reset discounts and use default sales unit prices if source is from far-side
            if (source is Web.Model.PurchaseQuote ||
                source is Web.Model.PurchaseOrder ||
                source is Web.Model.PurchaseInvoice ||
                source is Web.Model.DebitNote ||
                source is Web.Model.GoodsReceipt ||
                source is Web.Model.InventoryTransfer)
            {
                // Without lines there is nothing to reprice, so a null Lines array skips this
                // step.
                if (form.Lines is not null)
                {
                    // Maps an item key to its default sales unit price. Inventory and
                    // non-inventory items share this map, and Add throws if the same key appears
                    // in both sets.
                    var prices = new Dictionary<Guid, decimal>();

                    // Items whose default price is zero are left out, so lines using them keep the
                    // price copied from the source.
                    foreach (var item in Web.ApplicationData.Get(FileID).OfType<Web.Model.InventoryItem>().Where(x => x.DefaultSalesUnitPrice != decimal.Zero))
                        prices.Add(item.Key, item.DefaultSalesUnitPrice);

                    foreach (var item in Web.ApplicationData.Get(FileID).OfType<Web.Model.NonInventoryItem>().Where(x => x.DefaultSalesUnitPrice != decimal.Zero))
                        prices.Add(item.Key, item.DefaultSalesUnitPrice);

                    foreach (var line in form.Lines)
                    {
                        // Discounts from the source document are set to their default value on
                        // every line, even where the price is not replaced.
                        line.DiscountAmount = default;
                        line.DiscountPercentage = default;

                        // For example, a line for an item with a default price of 12.50 gets
                        // 12.50. A line with no item, or whose item has a zero default, keeps its
                        // copied price.
                        if (line.Item.HasValue && prices.ContainsKey(line.Item.Value))
                            line.SalesUnitPrice = prices[line.Item.Value];
                    }
                }
            }

            //default to customer stock-on-hand
            if (source is Web.Model.Customer far)
            {
                form.Customer = far.Key;

                var lines = new List<Web.Model.SalesInvoice.Line>();

                // Picks ledger entries on inventory-on-hand accounts that have a quantity, belong
                // to the customer matching Source.Value and name an inventory item. It then sums
                // the quantities per item. For example, entries of +10 and -4 for one item give 6.
                // Entries of +3 and -3 give 0, and that item is dropped by the positive-quantity
                // filter.
                var stocks = new Web.Query.GeneralLedger.GeneralLedger(FileID)
                    .Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && x.Qty.HasValue && x.Customer?.Key == Source.Value && x.InventoryItem != null)
                    .GroupBy(x => x.InventoryItem!)
                    .Select(x => new
                {
                    x.Key,
                    Qty = x.Sum(y => y.Qty!.Value)
                })
                    .Where(x => x.Qty > decimal.Zero)
                    .ToArray();

                foreach (var stock in stocks)
                {
                    // Each remaining item becomes one line. Its quantity is the summed on-hand
                    // amount, and its price and tax code come from the item's defaults.
                    lines.Add(new Web.Model.SalesInvoice.Line
                    {
                        Item = stock.Key.Key,
                        Qty = stock.Qty,
                        SalesUnitPrice = stock.Key.DefaultSalesUnitPrice,
                        TaxCode = stock.Key.DefaultTaxCode,
                    });
                }

                // Any lines already on the form are replaced. If the customer has no positive
                // stock, the result is an empty array.
                form.Lines = lines.ToArray();
            }
        }
    }
}
