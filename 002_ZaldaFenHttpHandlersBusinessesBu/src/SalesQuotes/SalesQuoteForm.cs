/*
 * Prepares a sales quote before editing, from an optional preset customer and an optional source
 * record. With no Key, the Customer field preselects a customer and its billing address. A
 * recognised source then has its fields and custom fields copied onto the quote. Copies from
 * purchase-side, debit note, goods receipt or inventory transfer records then have discounts
 * cleared and prices reset to item sales defaults. An inventory price list instead builds fresh
 * lines from its items.
 */
using HttpFramework;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryPriceList;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes
{
    [ProtoContract]
    internal sealed class SalesQuoteForm : NakedVueForm<SalesQuote>
    {
        /// <summary>
        /// Customer key to preselect; it is read only when Key has no value.
        /// </summary>
        [ProtoMember(1)] public Guid? Customer;

        protected override bool CanHaveImage()
        {
            return true;
        }

        protected override void OnSource(SalesQuote form, TwoAccountsWebdotNet.Model.Object source)
        {
            // Skipped when Key has a value. An unmatched Customer leaves the form unchanged.
            if (!Key.HasValue)
            {
                var customer = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Customer>(Customer);
                if (customer != null)
                {
                    form.Customer = customer.Key;
                    form.BillingAddress = customer.BillingAddress;
                }
            }

            // Each branch copies matching fields, then replaces CustomFields with CopyCustomFields
            // for SalesQuote. These branches run after the customer preset, so anything Copy
            // writes takes precedence.
            if (source is PurchaseQuote purchaseQuote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, purchaseQuote.CustomFields);
            }

            if (source is PurchaseOrder purchaseOrder)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, purchaseOrder.CustomFields);
            }

            if (source is PurchaseInvoice purchaseInvoice)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, purchaseInvoice.CustomFields);
            }

            if (source is SalesQuote salesQuote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, salesQuote.CustomFields);
            }

            if (source is SalesOrder salesOrder)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, salesOrder.CustomFields);
            }

            if (source is SalesInvoice salesInvoice)
            {
                Copy(salesInvoice, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, salesInvoice.CustomFields);
            }

            if (source is DebitNote debitNote)
            {
                Copy(debitNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, debitNote.CustomFields);
            }

            if (source is CreditNote creditNote)
            {
                Copy(creditNote, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, creditNote.CustomFields);
            }

            if (source is DeliveryNote deliveryNote)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, deliveryNote.CustomFields);
            }

            if (source is GoodsReceipt goodsReceipt)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, goodsReceipt.CustomFields);
            }

            if (source is InventoryTransfer inventoryTransfer)
            {
                Copy(source, form);
                form.CustomFields = CustomFieldExtensions.CopyCustomFields<SalesQuote>(FileID, inventoryTransfer.CustomFields);
            }

            // Only these source types are repriced. Sales quotes, orders, invoices, credit notes
            // and delivery notes keep their copied prices and discounts.
            if (source is PurchaseQuote || source is PurchaseOrder || source is PurchaseInvoice ||
                source is DebitNote || source is GoodsReceipt || source is InventoryTransfer)
                if (form.Lines != null)
                {
                    // Maps item key to default sales unit price across inventory and non-inventory
                    // items. Zero prices are left out, so they never override a copied price.
                    // Dictionary.Add throws on a repeated key, so each key must occur once across
                    // both sets.
                    var defaultPrice = new Dictionary<Guid, decimal>();
                    foreach (var item in ApplicationData.Get(FileID).OfType<InventoryItem>().Where(x => x.DefaultSalesUnitPrice != 0))
                        defaultPrice.Add(item.Key, item.DefaultSalesUnitPrice);
                    foreach (var item in ApplicationData.Get(FileID).OfType<NonInventoryItem>().Where(x => x.DefaultSalesUnitPrice != 0))
                        defaultPrice.Add(item.Key, item.DefaultSalesUnitPrice);
                    foreach (var line in form.Lines)
                    {
                        line.DiscountAmount = 0;
                        line.DiscountPercentage = 0;
                        // Example: a line copied at 8.00 with a 10% discount, for an item with
                        // default sales price 12.50, ends at 12.50 with no discount. A line with
                        // no Item keeps 8.00 but loses its discount.
                        if (line.Item.HasValue && defaultPrice.ContainsKey(line.Item.Value))
                            line.SalesUnitPrice = defaultPrice[line.Item.Value];
                    }
                }

            // A price list source replaces any lines with one line per item from
            // GetInventoryItems, each filled from the item's defaults. It also sets
            // HideTotalAmount.
            if (source is TwoAccountsWebdotNet.Model.InventoryPriceList inventoryPriceList)
            {
                var lines = new List<SalesQuote.Line>();
                var inventoryItems = ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryPriceList.InventoryPriceListView
                    .GetInventoryItems(FileID, inventoryPriceList);
                foreach (var inventoryItem in inventoryItems)
                    lines.Add(new SalesQuote.Line
                    {
                        Item = inventoryItem.Key,
                        LineDescription = inventoryItem.DefaultLineDescription,
                        SalesUnitPrice = inventoryItem.DefaultSalesUnitPrice,
                        TaxCode = inventoryItem.DefaultTaxCode
                    });
                form.HideTotalAmount = true;
                form.Lines = lines.ToArray();
            }
        }
    }
}
