/*
 * Builds the read-only display of a goods receipt. The header holds the title, reference and
 * description, followed by labelled fields for date, reference, order, invoice and location. It
 * adds the supplier's recipient details with its custom fields, then the line table. It also
 * supplies the edit form, copy-to options limited to sales and purchases, and an optional
 * per-receipt theme.
 */
using System;
using System.Linq;

using ZaldaFen.Extensions;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;

using ProtoBuf;

[ProtoContract]
sealed class GoodsReceiptView : View<Model.GoodsReceipt>
{
  protected override Form GetEditHandler() => new GoodsReceiptForm { FileID = FileID, Key = Key };
  protected override CopyToOptions GetCopyToOptions() => new() { SalesAndPurchases = true };
  protected override Guid GetTheme()
  {
    // Falls back to Guid.Empty when the receipt is missing, the custom-theme flag is off, or the
    // theme value is null, so the flag alone does not select a theme.
    if (ApplicationData.Get(FileID).SingleOrDefault<Model.GoodsReceipt?>(Key) is Model.GoodsReceipt o && o.HasGoodsReceiptCustomTheme && o.GoodsReceiptCustomTheme is Guid theme)
      return theme;
    return Guid.Empty;
  }
  protected override ViewData GetViewData(Model.GoodsReceipt o)
  {
    var po = ApplicationData.Get(FileID).SingleOrDefault<Model.PurchaseOrder>(o.PurchaseOrder);
    var pi = ApplicationData.Get(FileID).SingleOrDefault<Model.PurchaseInvoice>(o.PurchaseInvoice);
    var result = new ViewData
    {
      title = Strings.GoodsReceipt,
      reference = o.Reference,
      description = o.Description,
    };
    result.fields.Add(new() { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });
    if (!string.IsNullOrWhiteSpace(o.Reference))
      result.fields.Add(new() { label = Strings.Reference, text = o.Reference });
    // A linked purchase order's name takes precedence over the typed order number, which shows
    // only when no linked order is found; the invoice number below follows the same rule.
    if (po is not null)
      result.fields.Add(new() { label = Strings.OrderNumber, text = po.GetName() });
    else if (!string.IsNullOrWhiteSpace(o.OrderNumber))
      result.fields.Add(new() { label = Strings.OrderNumber, text = o.OrderNumber });
    if (pi is not null)
      result.fields.Add(new() { label = Strings.InvoiceNumber, text = pi.GetName() });
    else if (!string.IsNullOrWhiteSpace(o.InvoiceNumber))
      result.fields.Add(new() { label = Strings.InvoiceNumber, text = o.InvoiceNumber });
    if (ApplicationData.Get(FileID).SingleOrDefault<Model.InventoryLocation>(o.InventoryLocation) is Model.InventoryLocation location)
      result.fields.Add(new() { label = Strings.InventoryLocation, text = location.GetName() });
    // Recipient and supplier custom fields are filled only when a supplier key is set and resolves
    // to a record; otherwise they stay at their defaults.
    if (o.Supplier is Guid supplierKey && ApplicationData.Get(FileID).SingleOrDefault<Model.Supplier>(supplierKey) is Model.Supplier supplier)
    {
      result.recipient.code = supplier.Code;
      result.recipient.name = supplier.Name;
      result.recipient.address = supplier.Address;
      result.recipient.email = supplier.Email;
      result.custom_fields.AddRange(GetCustomFields(typeof(Model.Supplier), supplier.CustomFields));
      result.custom_fields.AddRange(GetCustomFields2(typeof(Model.Supplier), supplier.CustomFields2));
    }
    result.table = GetTable(FileID, o, true, true, false, o.HasLineNumber, false, false);
    return result;
  }
}
