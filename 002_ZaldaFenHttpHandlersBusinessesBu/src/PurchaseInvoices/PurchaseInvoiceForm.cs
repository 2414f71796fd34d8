namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a purchase invoice. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class PurchaseInvoiceForm : NakedVueForm<Model.PurchaseInvoice>
{
  protected override void OnSource(Model.PurchaseInvoice form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.PurchaseInvoice>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
