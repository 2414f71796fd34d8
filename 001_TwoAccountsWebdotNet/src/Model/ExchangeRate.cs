namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// The rate of a foreign currency from a date on: documents in that currency that carry no rate
/// of their own take the rate in force on their date (the earliest rate also covers the dates before it).
/// </summary>
[ProtoContract, Guid("acbd9bfe-417f-46c8-915f-3004dd0a3577")]
public class ExchangeRate : Object
{
    [ProtoMember(1)] public Guid? Currency;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public ExchangeRateType Obsolete_Type;
    [ProtoMember(4)] public decimal Obsolete_BaseRate;
    [ProtoMember(5)] public decimal Obsolete_CounterRate;
    /// <summary>Base currency for one unit of the foreign currency (the inverse when ExchangeRateIsInverse); 0 is no rate.</summary>
    [ProtoMember(6)] public decimal ExchangeRateValue;
    [ProtoMember(7)] public bool ExchangeRateIsInverse;

    // 0 is left for "not set", which the upgrade steps treat as a counter rate.
    public enum ExchangeRateType { Base = 1 }

    /// <summary>The rate of that currency in force on that date, or null when it has none.</summary>
    public static ExchangeRate Get(ReadOnlyDatabase database, Guid? currency, DateTime date)
    {
        var rates = database.OfType<ExchangeRate>().Where(x => x.Currency == currency && x.ExchangeRateValue > 0).OrderBy(x => x.Date).ToArray();
        return rates.LastOrDefault(x => x.Date <= date) ?? rates.FirstOrDefault();
    }
}
