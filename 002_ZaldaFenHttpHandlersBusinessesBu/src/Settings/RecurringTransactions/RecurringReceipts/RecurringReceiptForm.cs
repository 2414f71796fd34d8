namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringReceipts;

using ProtoBuf;

/// <summary>
/// The form of a recurring receipt. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class RecurringReceiptForm : NakedVueForm<Model.RecurringReceipt>
{
  protected override void OnSource(Model.RecurringReceipt form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
