namespace ZaldaFen.HttpHandlers.Businesses.Business.BillableTime;

using ProtoBuf;

/// <summary>
/// The form of a billable time entry. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class BillableTimeEntryForm : NakedVueForm<Model.BillableTimeEntry>
{
  protected override void OnSource(Model.BillableTimeEntry form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
