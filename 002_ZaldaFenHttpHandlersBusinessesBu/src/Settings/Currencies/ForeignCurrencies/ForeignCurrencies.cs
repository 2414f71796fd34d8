using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ForeignCurrencies;

/// <summary>The foreign currencies of the business, which bank accounts, customers and suppliers may be kept in.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("2e7c1f0a-5b8d-4f3e-9c61-7d2a4b9e0f15")]
sealed class ForeignCurrencies : NakedObjectsWithAutomaticRows<ForeignCurrency>
{
    [Default]
    [Guid("8b3d6e21-4a7c-4f90-b2e5-1c9f0d7a3e64")]
    public string[] GetCode(ForeignCurrency[] rows) => rows.Select(x => x.Code).ToArray();

    [Default]
    [Guid("d5f2a9c4-7e18-4b36-a0d9-3f6c8e1b2a57")]
    public string[] GetName(ForeignCurrency[] rows) => rows.Select(x => x.Name).ToArray();

    /// <summary>Each currency's exchange rates.</summary>
    [Default]
    [Guid("6a9e4c17-2d5b-4f83-9e0a-b7c3d1f5e428")]
    public BusinessTemplate[] GetExchangeRates(ForeignCurrency[] rows) =>
        rows.Select(x => (BusinessTemplate)new ExchangeRates.ExchangeRates { FileID = FileID, ForeignCurrency = x.Key, Referrer = ToUrl() }).ToArray();
}

/// <summary>The form of a foreign currency: its code, name, symbol and decimal places.</summary>
[ProtoContract]
sealed class ForeignCurrencyForm : NakedVueForm<ForeignCurrency>
{
}
