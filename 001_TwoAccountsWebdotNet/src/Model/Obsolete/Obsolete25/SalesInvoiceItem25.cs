/*
 * Fields and tags match SalesInvoiceItem24, Discount at tag 10 included; only its [Guid] and
 * namespace tell the two types apart when GetGuidByType names a record type.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete25;

[ProtoContract, Guid("7c619286-fcf5-4a50-94bc-b100acd82f47")]
public class SalesInvoiceItem25 : NamedObject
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
