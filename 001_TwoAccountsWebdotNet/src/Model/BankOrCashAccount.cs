/*
 * A bank or cash account record, stored with protobuf-net under the numbers its ProtoMember
 * attributes give, whose label joins its code and name.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("c2d3fa0a-0887-422f-af9e-37e0ad6b8df2")]
public class BankOrCashAccount : NamedObject
{
    /// <summary>
    /// The ProtoMember numbers are the fields' keys in stored data, so renumbering or reusing one
    /// would read saved accounts into the wrong field.
    /// </summary>
    [ProtoMember(1)] public Enums.CashAccountType Obsolete_Type;
    [ProtoMember(2)] public Guid? Currency;
    [ProtoMember(3)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance;
    [ProtoMember(5)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(6)] public string Obsolete_AccountNumber;
    [ProtoMember(7)] public string Obsolete_FinancialInsitution;
    [ProtoMember(8)] public decimal CreditLimit;
    [ProtoMember(9)] public decimal Obsolete_ExchangeRate2;
    [ProtoMember(10)] public bool Obsolete_ExchangeRateIsInverse2;
    [ProtoMember(11)] public string Code;
    [ProtoMember(12)] public Dictionary<Guid, string> CustomFields;

    /// <summary>
    /// Joins Code and Name through NamedObject's CodeAndName.
    /// </summary>
    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
