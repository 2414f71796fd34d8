namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPurchaseInvoices;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a recurring purchase invoice. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class RecurringPurchaseInvoiceForm : NakedVueForm<Model.RecurringPurchaseInvoice>
{
  protected override void OnSource(Model.RecurringPurchaseInvoice form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.RecurringPurchaseInvoice>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
