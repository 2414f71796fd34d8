namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPurchaseOrders;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a recurring purchase order. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class RecurringPurchaseOrderForm : NakedVueForm<Model.RecurringPurchaseOrder>
{
  protected override void OnSource(Model.RecurringPurchaseOrder form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.RecurringPurchaseOrder>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
