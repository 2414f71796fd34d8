namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a sales quote, as the views' Copy to opens it: made from another record
/// (Source), it starts with the fields of the same name and the custom fields that apply to it.
/// The first commit's SalesQuoteForm is in SalesQuotes/SalesQuoteForm.cs, out of the build because its price-list branch calls the report InventoryPriceListView (Reports/InventoryPriceList, a Report2 page), which is not built yet;
/// when that file joins the build, this one goes.
/// </summary>
[ProtoContract]
sealed class SalesQuoteForm : NakedVueForm<Model.SalesQuote>
{
  protected override void OnSource(Model.SalesQuote form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.SalesQuote>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
