namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a payment. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class PaymentForm : NakedVueForm<Model.Payment>
{
  protected override void OnSource(Model.Payment form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.Payment>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
