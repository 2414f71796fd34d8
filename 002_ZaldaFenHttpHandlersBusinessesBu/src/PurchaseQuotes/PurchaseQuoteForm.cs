namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseQuotes;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a purchase quote. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class PurchaseQuoteForm : NakedVueForm<Model.PurchaseQuote>
{
  protected override void OnSource(Model.PurchaseQuote form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.PurchaseQuote>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
