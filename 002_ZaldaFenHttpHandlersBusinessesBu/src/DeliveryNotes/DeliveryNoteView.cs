/*
 * Builds the read-only display of a delivery note and supplies the edit form, copy options, email
 * template and theme for it. GetViewData assembles the title, delivery date, reference, order and
 * invoice numbers, source location and line table. It then fills the recipient from the linked
 * customer when that customer resolves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;

[ProtoContract]
internal sealed class DeliveryNoteView : View<DeliveryNote>
{
    protected override Form GetEditHandler()
    {
        // The edit handler shares this view's FileID and Key, so editing opens the same note in
        // DeliveryNoteForm.
        return new DeliveryNoteForm { FileID = FileID, Key = Key };
    }

    protected override CopyToOptions GetCopyToOptions()
    {
        return new CopyToOptions { SalesAndPurchases = true };
    }

    protected override IEmailTemplate GetEmailTemplate()
    {
        return ApplicationData.Get(FileID).Single<EmailTemplateForDeliveryNote>();
    }

    protected override Guid GetTheme()
    {
        // Returns the custom theme only when its flag is on and a value is set. It returns
        // Guid.Empty otherwise, including when the note cannot be found.
        var deliveryNote = ApplicationData.Get(FileID).SingleOrDefault<DeliveryNote>(Key);
        // Custom theme if available
        if (deliveryNote?.HasDeliveryNoteCustomTheme == true && deliveryNote.DeliveryNoteCustomTheme is not null)
        {
            return (Guid)deliveryNote.DeliveryNoteCustomTheme;
        }
        return Guid.Empty;
    }

    protected override ViewData GetViewData(DeliveryNote o)
    {
        var data = new ViewData
        {
            title = Strings.DeliveryNote
        };

        // The custom title replaces the default only when its flag is on and the text is not
        // blank, so a title of only spaces keeps the default.
        if (o.HasDeliveryNoteCustomTitle && !string.IsNullOrWhiteSpace(o.DeliveryNoteCustomTitle))
        {
            data.title = o.DeliveryNoteCustomTitle;
        }

        data.reference = o.Reference;
        data.description = o.Description;

        data.fields.Add(new ViewData.Field
        {
            label = Strings.DeliveryDate,
            text = o.DeliveryDate.ToLocalShortDisplayString()
        });

        if (!string.IsNullOrWhiteSpace(o.Reference))
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.Reference,
                text = o.Reference
            });
        }

        // A linked sales order that resolves wins, and its name is shown; the typed OrderNumber is
        // shown only when no linked order is found. Invoice numbers below follow the same rule.
        var salesOrder = ApplicationData.Get(FileID).SingleOrDefault<SalesOrder>(o.SalesOrder);
        if (salesOrder != null)
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.OrderNumber,
                text = salesOrder.GetName()
            });
        }
        else if (!string.IsNullOrWhiteSpace(o.OrderNumber))
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.OrderNumber,
                text = o.OrderNumber
            });
        }

        var salesInvoice = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>(o.SalesInvoice);
        if (salesInvoice != null)
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.InvoiceNumber,
                text = salesInvoice.GetName()
            });
        }
        else if(!string.IsNullOrWhiteSpace(o.InvoiceNumber))
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.InvoiceNumber,
                text = o.InvoiceNumber
            });
        }

        // The source location appears under "From" only when it resolves in this file.
        var inventoryLocation = ApplicationData.Get(FileID).SingleOrDefault<InventoryLocation>(o.InventoryLocation);
        if (inventoryLocation != null)
        {
            data.fields.Add(new ViewData.Field
            {
                label = Strings.From,
                text = inventoryLocation.GetName()
            });
        }

        // Discount and item-to-use-instead columns are off for delivery notes, and line numbers
        // follow the note's HasLineNumber.
        data.table = GetTable(FileID, o, true, true, false, o.HasLineNumber, showItemToUseInstead: false, showDiscount: false);

        // With no customer set, or a customer key that does not resolve, the recipient and
        // customer custom fields stay empty.
        if (!o.Customer.HasValue)
            return data;

        var customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer.Value);

        if (customer == null)
            return data;

        data.recipient.code = customer.Code;
        data.recipient.name = customer.Name;
        // The address is taken from the delivery note, not the customer record, and both of the
        // customer's custom field sets are appended.
        data.recipient.address = o.DeliveryAddress;
        data.recipient.email = customer.Email;
        data.custom_fields.AddRange(GetCustomFields(typeof(Customer), customer.CustomFields));
        data.custom_fields.AddRange(GetCustomFields2(typeof(Customer), customer.CustomFields2));

        return data;
    }
}
