using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ExchangeRates;

/// <summary>
/// The documents an exchange rate is in force for: those in its currency (or of an account,
/// customer, supplier or employee in it) dated from the rate on, up to the next rate of the currency.
/// </summary>
[ProtoContract]
[Guid("9a1631d6-e112-444b-b5e7-d02868b77b7d")]
sealed class ExchangeRateTransactions : NakedObjectsWithCustomFields<Transaction>
{
    [ProtoMember(1)] public Guid? ExchangeRate;

    protected override void InnerGet4(Context context)
    {
        var database = ApplicationData.Get(FileID);
        var currency = database.SingleOrDefault<Model.ExchangeRate>(ExchangeRate)?.Currency;
        var inCurrency = database.OfType<Model.Object>().Where(x => x.Key == currency || x.GetType().GetField("Currency")?.GetValue(x) as Guid? == currency).Select(x => x.Key).ToHashSet();
        var rows = database.OfType<Transaction>().Where(x => x is IForeignCurrencyTransaction { Currency: { } key } document
            && currency != null && inCurrency.Contains(key) && Model.ExchangeRate.Get(database, currency, document.Date)?.Key == ExchangeRate).ToArray();
        context.Set<Array>(rows);
        context.Set(new Total { Value = rows.Length });
        base.InnerGet4(context);
    }

    [Default, WhitespaceNoWrap, Center, MinWidth]
    [Guid("f10d4d97-0f8d-41b8-818d-4c4e07f3e21c")]
    public DateTime[] GetDate(Transaction[] rows) => rows.Select(x => ((IForeignCurrencyTransaction)x).Date).ToArray();

    [Default]
    [Guid("4c6a3fd6-0b9e-4f0e-8a39-0f7f2f0a51a2")]
    public string[] GetTransaction(Transaction[] rows) => rows.Select(x => x.GetNameAndDescription()).ToArray();

    /// <summary>The document's own line (a receipt's bank line), in the foreign currency.</summary>
    [Default, Right]
    [Guid("0b7e6d2c-9a41-4f58-b3c6-e18f2d5a7c90")]
    public Tuple<decimal, Currency>[] GetAmount(Transaction[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).FirstOrDefault(y => y.IsBalancing)?.GetTransactionAmountWithCurrency()).ToArray();
    }

    /// <summary>The same line in the base currency, at the rate.</summary>
    [Default, Right, Bold]
    [Guid("c4a8f1e3-6d27-4b90-a5e2-3f9b0c7d1e68")]
    public Tuple<decimal, Currency>[] GetBaseAmount(Transaction[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var baseCurrency = TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(FileID).Get();
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).FirstOrDefault(y => y.IsBalancing) is { } line ? new Tuple<decimal, Currency>(line.BaseAmount, baseCurrency) : null).ToArray();
    }
}
