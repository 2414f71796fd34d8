/*
 * A supplier record, stored with protobuf under fixed member numbers: its currency, code, address,
 * email, custom field values and the division its summary counts it under, shown in lists by its
 * code and name.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("d18fe05d-69e5-484c-aa59-54bbf9eac74b")]
public class Supplier : NamedObject
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(3)] public Enums.StartingBalanceType Obsolete_StartingBalanceType;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance;
    [ProtoMember(5)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(6)] public decimal Obsolete_ExchangeRate2;
    [ProtoMember(7)] public bool Obsolete_ExchangeRateIsInverse2;
    [ProtoMember(8)] public string Code;
    [ProtoMember(9)] public string Address;
    [ProtoMember(10)] public string Email;
    [ProtoMember(11)] public Dictionary<Guid, string> CustomFields;
    /// <summary>
    /// The CustomFields shape, which CopyCustomFields remaps onto another record type's field
    /// definitions.
    /// </summary>
    [ProtoMember(12)] public CustomFields CustomFields2;

    /// <summary>The division the supplier summary counts the contact under.</summary>
    [ProtoMember(13)] public Guid? Division;

    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
