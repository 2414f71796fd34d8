/*
 * An account record that holds only an optional currency. Its other members are named obsolete and
 * keep their serialized member numbers 2 to 6.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("1b8f4b2d-04df-4e4d-81a1-2cb3c1739b0f")]
public class SpecialAccount : Object
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(3)] public decimal Obsolete_StartingBalance;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(5)] public decimal Obsolete_ExchangeRate2;
    [ProtoMember(6)] public bool Obsolete_ExchangeRateIsInverse2;
}
