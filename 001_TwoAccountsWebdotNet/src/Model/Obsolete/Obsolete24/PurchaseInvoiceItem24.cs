/*
 * A named purchase invoice item: an account key, a code, a description, custom fields keyed by
 * Guid, and an optional unit price, tax code and tracking code; ObjectExtensions.IsInactive finds
 * its bool Inactive by reflection.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete24;

[ProtoContract, Guid("1f9b3265-8707-4dd9-8d59-2dcb4c8e1aaa")]
public class PurchaseInvoiceItem24 : NamedObject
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
}
