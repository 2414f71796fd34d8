/*
 * A customer record stored with protobuf-net: its currency, code, addresses, email, custom field
 * values and division, with GetCodeAndName joining code and name for display.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("5089ac40-0135-4c3e-949c-8ee25c201b31")]
public class Customer : NamedObject
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(3)] public Enums.StartingBalanceType Obsolete_StartingBalanceType;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance;
    [ProtoMember(5)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(6)] public decimal Obsolete_ExchangeRate2;
    [ProtoMember(7)] public bool Obsolete_ExchangeRateIsInverse2;
    [ProtoMember(8)] public string Code;
    [ProtoMember(9)] public string BillingAddress;
    [ProtoMember(10)] public string DeliveryAddress;
    [ProtoMember(11)] public string Email;
    /// <summary>
    /// Holds custom field texts by the field definition's key.
    /// </summary>
    [ProtoMember(12)] public Dictionary<Guid, string> CustomFields;
    /// <summary>
    /// Holds typed custom field values (text, numbers, dates, lists, ticks), kept apart from the
    /// text-only map above.
    /// </summary>
    [ProtoMember(13)] public CustomFields CustomFields2;

    /// <summary>The division the customer summary counts the contact under.</summary>
    [ProtoMember(14)] public Guid? Division;

    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
