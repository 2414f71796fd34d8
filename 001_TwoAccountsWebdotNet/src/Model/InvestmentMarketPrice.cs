namespace TwoAccountsWebdotNet.Model;

/// <summary>The market price of one unit of an investment on a date, in the base currency or in a foreign one (Currency).</summary>
[ProtoContract, Guid("44a3e5e5-ac58-44e0-8a34-f23c35539dea")]
public class InvestmentMarketPrice : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public Guid? Investment;
    [ProtoMember(3)] public decimal MarketPrice;
    [ProtoMember(4)] public Guid? Currency;

    /// <summary>The price in the base currency; none for a price in a foreign currency, which has no rate here.</summary>
    public decimal? GetMarketPriceInBaseCurrency(BaseCurrency baseCurrency) => Currency == null || Currency == baseCurrency.Key ? MarketPrice : null;
}
