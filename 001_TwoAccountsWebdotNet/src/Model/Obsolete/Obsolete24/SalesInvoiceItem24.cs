/*
 * A named sales invoice item with the nine fields and tags of PurchaseInvoiceItem24, plus an
 * optional Discount at tag 10; ObjectExtensions.IsInactive finds its bool Inactive by reflection.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete24;

[ProtoContract, Guid("3e562872-2e08-4ce0-942f-7dbc8e5f001e")]
public class SalesInvoiceItem24 : NamedObject
{
    [ProtoMember(1)] public Guid? AccountID;
    [ProtoMember(2)] public string Code;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public bool Inactive;
    [ProtoMember(5)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(6)] public decimal? UnitPrice;
    [ProtoMember(7)] public Guid? TaxCode;
    [ProtoMember(8)] public Guid? TrackingCode;
    [ProtoMember(9)] public Guid? Obsolete_InventoryItem;
    [ProtoMember(10)] public decimal? Discount;
}
