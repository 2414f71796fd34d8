namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a sales order, as the views' Copy to opens it: made from another record
/// (Source), it starts with the fields of the same name and the custom fields that apply to it.
/// The first commit's SalesOrderForm is in SalesOrders/SalesOrders.cs, out of the build because that file also holds the SalesOrderLines list, which opens SalesOrderView (sales orders' own issue);
/// when that file joins the build, this one goes.
/// </summary>
[ProtoContract]
sealed class SalesOrderForm : NakedVueForm<Model.SalesOrder>
{
  protected override void OnSource(Model.SalesOrder form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.SalesOrder>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
