namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringSalesQuotes;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a recurring sales quote. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class RecurringSalesQuoteForm : NakedVueForm<Model.RecurringSalesQuote>
{
  protected override void OnSource(Model.RecurringSalesQuote form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.RecurringSalesQuote>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
