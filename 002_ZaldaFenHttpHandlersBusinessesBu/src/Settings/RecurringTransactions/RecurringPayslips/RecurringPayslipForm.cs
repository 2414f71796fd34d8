namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPayslips;

using ProtoBuf;

/// <summary>
/// The form of a recurring payslip. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class RecurringPayslipForm : NakedVueForm<Model.RecurringPayslip>
{
  protected override void OnSource(Model.RecurringPayslip form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
