namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("acbd9bfe-417f-46c8-915f-3004dd0a3577")]
public class ExchangeRate : Object
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public ExchangeRateType Obsolete_Type;
    [ProtoMember(4)] public decimal Obsolete_BaseRate;
    [ProtoMember(5)] public decimal Obsolete_CounterRate;

    // 0 is left for "not set", which the upgrade steps treat as a counter rate.
    public enum ExchangeRateType { Base = 1 }
}
