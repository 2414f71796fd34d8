namespace ZaldaFen.HttpHandlers.Businesses.Business.Payslips;

using ProtoBuf;

/// <summary>
/// The form of a payslip. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class PayslipForm : NakedVueForm<Model.Payslip>
{
  protected override void OnSource(Model.Payslip form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
