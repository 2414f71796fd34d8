namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringInterAccountTransfers;

using ProtoBuf;

/// <summary>
/// The form of a recurring inter account transfer. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class RecurringInterAccountTransferForm : NakedVueForm<Model.RecurringInterAccountTransfer>
{
  protected override void OnSource(Model.RecurringInterAccountTransfer form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
