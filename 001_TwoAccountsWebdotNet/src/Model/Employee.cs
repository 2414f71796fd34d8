/*
 * An employee record, serialized by protobuf-net member number, that an expense claim can name as
 * PaidBy so the claim credits the employee clearing account.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("0ad0d4d4-2430-45c3-b41a-2398af87377f")]
public class Employee : NamedObject
{
    [ProtoMember(1)] public Guid? Currency;
    /// <summary>
    /// The Obsolete fields keep their numbers because stored records are matched to fields by
    /// number.
    /// </summary>
    [ProtoMember(2)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(3)] public decimal Obsolete_StartingBalance;
    [ProtoMember(4)] public decimal Obsolete_StartingBalanceAmount2;
    [ProtoMember(5)] public decimal Obsolete_ExchangeRate2;
    [ProtoMember(6)] public bool Obsolete_ExchangeRateIsInverse2;
    [ProtoMember(7)] public string Address;
    [ProtoMember(8)] public string Email;
    [ProtoMember(9)] public bool Inactive;
    /// <summary>The values of the classic custom fields, by key.</summary>
    [ProtoMember(10)] public Dictionary<Guid, string> CustomFields;
}
