/*
 * A Currency whose rates come from ExchangeRate records; its three members are obsolete starting
 * and default rates.
 */
namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("bf3fdbba-6d96-4da1-b525-e95a80b1f5c5")]
public class ForeignCurrency : Currency
{
    [ProtoMember(1)] public decimal Obsolete_StartingExchangeRate;
    [ProtoMember(2)] public decimal Obsolete_DefaultExchangeRate;
    [ProtoMember(3)] public bool Obsolete_DefaultExchangeRateIsInverse;
}
