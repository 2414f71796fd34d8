using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.InvestmentMarketPrices;

/// <summary>The market prices of the investments on dates, which the investment reports value them at.</summary>
[ProtoContract]
[Guid("09dba1ad-aed1-4a38-8eb5-001938078003")]
[SettingsItemScreenshot("fa-chart-line", nameof(InvestmentMarketPrices))]
sealed class InvestmentMarketPrices : NakedObjectsWithAutomaticRows<InvestmentMarketPrice>
{
    [Default]
    [Guid("7c865a21-2f60-40bd-abd4-3871c4ef5722")]
    public DateTime[] GetDate(InvestmentMarketPrice[] rows) => rows.Select(x => x.Date).ToArray();

    [Default]
    [Guid("6c97f893-1234-4486-8524-447a6d5cf7ff")]
    public Investment[] GetInvestment(InvestmentMarketPrice[] rows) => rows.Select(x => ApplicationData.Get(FileID).SingleOrDefault<Investment>(x.Investment)).ToArray();

    [Default, Right]
    [Guid("c1a8f223-5578-4ea7-9186-cf9261ff162c")]
    public decimal[] GetMarketPrice(InvestmentMarketPrice[] rows) => rows.Select(x => x.MarketPrice).ToArray();
}

/// <summary>The form of a market price: its date, investment, price and the currency it is in.</summary>
[ProtoContract]
sealed class InvestmentMarketPriceForm : NakedVueForm<InvestmentMarketPrice>
{
}
