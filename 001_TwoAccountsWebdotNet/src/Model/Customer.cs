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
}
