namespace ZaldaFen.HttpHandlers.Businesses.Business.Customers;

using ProtoBuf;

/// <summary>
/// The form of a customer. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class CustomerForm : NakedVueForm<Model.Customer>
{
  protected override void OnSource(Model.Customer form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
