/*
 * Fields and tags match PurchaseInvoiceItem24; only its [Guid] and namespace tell the two types
 * apart, since GetGuidByType names a record type by its Guid.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete25;

[ProtoContract, Guid("d0ca41f9-6949-4b7c-99e5-1ea685545ec2")]
public class PurchaseInvoiceItem25 : NamedObject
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
