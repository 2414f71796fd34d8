namespace ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a goods receipt. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class GoodsReceiptForm : NakedVueForm<Model.GoodsReceipt>
{
  protected override void OnSource(Model.GoodsReceipt form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.GoodsReceipt>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
