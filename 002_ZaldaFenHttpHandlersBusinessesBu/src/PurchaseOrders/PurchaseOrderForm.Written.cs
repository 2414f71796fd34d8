namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a purchase order, as the views' Copy to opens it: made from another record
/// (Source), it starts with the fields of the same name and the custom fields that apply to it.
/// The first commit's PurchaseOrderForm is in PurchaseOrders/PurchaseOrders.cs, out of the build because that file also holds the PendingPurchaseOrders list, whose base NakedObjectsOfPendingRecurringTransactions is not written yet;
/// when that file joins the build, this one goes.
/// </summary>
[ProtoContract]
sealed class PurchaseOrderForm : NakedVueForm<Model.PurchaseOrder>
{
  protected override void OnSource(Model.PurchaseOrder form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.PurchaseOrder>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
