/*
 * Prefills a new debit note from an existing document, and leaves the form alone when an existing
 * note is being edited. A preset Supplier is applied first, then fields and custom fields are
 * copied from whichever supported source type was given. For sales quotes, orders and invoices,
 * credit notes and inventory transfers that have lines, each line's discounts are zeroed and its
 * purchase unit price is replaced with the item's default purchase price where one is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using Object = TwoAccountsWebdotNet.Model.Object;

namespace ZaldaFen.HttpHandlers.Businesses.Business.DebitNotes;

[ProtoContract]
internal sealed class DebitNoteForm : NakedVueForm<DebitNote>
{
    /// <summary>
    /// Supplier picked before the form opens, carried as protobuf member 1; it is applied on create
    /// only, before any copying from the source.
    /// </summary>
    [ProtoMember(1)]
    public Guid? Supplier;

    protected override bool CanHaveImage()
    {
        return true;
    }

    protected override void OnSource(DebitNote form, Object source)
    {
        // Only do below if it's a create
        if (Key is not null)
        {
            return;
        }

        if (Supplier is not null)
        {
            form.Supplier = Supplier;
        }

        // Each source match copies shared fields with Copy and then rebuilds custom fields through
        // CopyCustomFields, passing FileID and DebitNote as the target type, rather than keeping
        // the source's custom fields as they are.
        if (source is PurchaseQuote purchaseQuote)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, purchaseQuote.CustomFields);
        }

        if (source is PurchaseOrder purchaseOrder)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, purchaseOrder.CustomFields);
        }

        if (source is PurchaseInvoice purchaseInvoice)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, purchaseInvoice.CustomFields);
        }

        if (source is SalesQuote salesQuote)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, salesQuote.CustomFields);
        }

        if (source is SalesOrder salesOrder)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, salesOrder.CustomFields);
        }

        if (source is SalesInvoice salesInvoice)
        {
            Copy(salesInvoice, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, salesInvoice.CustomFields);
        }

        if (source is DebitNote debitNote)
        {
            Copy(debitNote, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, debitNote.CustomFields);
        }

        if (source is CreditNote creditNote)
        {
            Copy(creditNote, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, creditNote.CustomFields);
        }

        if (source is DeliveryNote deliveryNote)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, deliveryNote.CustomFields);
        }

        if (source is GoodsReceipt goodsReceipt)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, goodsReceipt.CustomFields);
        }

        if (source is InventoryTransfer inventoryTransfer)
        {
            Copy(source, form);
            form.CustomFields = CustomFieldExtensions.CopyCustomFields<DebitNote>(FileID, inventoryTransfer.CustomFields);
        }

        // Copy over more from original in the line items scenario
        if (source is not (SalesQuote or SalesOrder or SalesInvoice or CreditNote or InventoryTransfer)
            || form.Lines is null)
        {
            // Purchase quotes, orders and invoices, debit notes, delivery notes and goods receipts
            // end here, as does any form with null Lines, so they keep the prices and discounts
            // they were copied with.
            return;
        }

        // Overwrite unit prices with those from line type presets
        Dictionary<Guid, decimal> unitPrices = new();

        // Builds a map from item key to default purchase unit price across inventory and
        // non-inventory items, leaving out zero defaults. For example, an item with default 12.50
        // puts 12.50 on its lines, while an item with default 0 is absent and its lines keep the
        // copied price.
        var inventoryItems = ApplicationData.Get(FileID)
            .OfType<InventoryItem>()
            .Where(x => x.DefaultPurchaseUnitPrice != decimal.Zero);
        foreach (var inventoryItem in inventoryItems)
        {
            unitPrices.Add(inventoryItem.Key, inventoryItem.DefaultPurchaseUnitPrice);
        }

        var nonInventoryItems = ApplicationData.Get(FileID)
            .OfType<NonInventoryItem>()
            .Where(x => x.DefaultPurchaseUnitPrice != decimal.Zero);
        foreach (var inventoryItem in nonInventoryItems)
        {
            unitPrices.Add(inventoryItem.Key, inventoryItem.DefaultPurchaseUnitPrice);
        }

        foreach (var line in form.Lines)
        {
            // discount is fixed from previous transactions and cannot be changed in create/edit forms
            line.DiscountAmount = decimal.Zero;
            line.DiscountPercentage = decimal.Zero;

            // Lines with no item, or with an item absent from the map, keep their copied
            // PurchaseUnitPrice, but their discounts are still zeroed.
            if (line.Item is not null && unitPrices.ContainsKey(line.Item.Value))
            {
                line.PurchaseUnitPrice = unitPrices[line.Item.Value];
            }
        }
    }
}
