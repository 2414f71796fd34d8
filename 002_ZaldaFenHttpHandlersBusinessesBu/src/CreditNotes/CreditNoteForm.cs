namespace ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes;

using ProtoBuf;
using TwoAccountsWebdotNet.Query;

/// <summary>
/// The form of a credit note. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name and the custom fields that apply to it.
/// </summary>
[ProtoContract]
sealed class CreditNoteForm : NakedVueForm<Model.CreditNote>
{
  protected override void OnSource(Model.CreditNote form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
    form.CustomFields = FileID.CopyCustomFields<Model.CreditNote>(source.GetType().GetField(nameof(form.CustomFields))?.GetValue(source) as Model.CustomFields);
  }
}
