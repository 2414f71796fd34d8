namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringJournalEntries;

using ProtoBuf;

/// <summary>
/// The form of a recurring journal entry. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class RecurringJournalEntryForm : NakedVueForm<Model.RecurringJournalEntry>
{
  protected override void OnSource(Model.RecurringJournalEntry form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
