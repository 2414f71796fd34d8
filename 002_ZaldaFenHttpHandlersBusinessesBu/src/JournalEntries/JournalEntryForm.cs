namespace ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;

using ProtoBuf;

/// <summary>
/// The form of a journal entry. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class JournalEntryForm : NakedVueForm<Model.JournalEntry>
{
  protected override void OnSource(Model.JournalEntry form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
