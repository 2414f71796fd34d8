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

  // A line's item is a payslip item.
  protected override (Guid, string)[] GetReferences(string field) => field == nameof(Model.Payslip.Earned.Item)
    ? [.. base.GetReferences(nameof(Model.PayslipEarningsItem)), .. base.GetReferences(nameof(Model.PayslipDeductionItem)), .. base.GetReferences(nameof(Model.PayslipContributionItem))]
    : base.GetReferences(field);
}
