namespace ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

using ProtoBuf;

/// <summary>
/// The form of a supplier. Made from another record (Source, as a view's Copy to does), it starts with
/// the fields of the same name.
/// </summary>
[ProtoContract]
sealed class SupplierForm : NakedVueForm<Model.Supplier>
{
  protected override void OnSource(Model.Supplier form, Model.Object source)
  {
    if (source == null) return;
    Copy(source, form);
  }
}
