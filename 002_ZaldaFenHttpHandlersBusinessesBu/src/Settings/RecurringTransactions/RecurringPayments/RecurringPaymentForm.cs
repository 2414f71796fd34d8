namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPayments;

using ProtoBuf;

/// <summary>
/// The form of a recurring payment. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class RecurringPaymentForm : NakedVueForm<Model.RecurringPayment>
{
  protected override void OnSource(Model.RecurringPayment form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
