/*
 * Builds a table of stored exchange rates with date, currency, rate text and transaction-count
 * columns. OnGetRows narrows the rows by the optional ForeignCurrency and Date fields before the
 * base class takes them. Each Get column method then returns one entry per row in the same order,
 * with null where a row has no value. GetTransactions pairs each rate with the count of
 * foreign-currency transactions dated within that rate's period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ExchangeRates;

[Guid("976c7163-0408-4845-b543-c151df08d772")]
[NamespaceEntry]
[ProtoContract]
internal sealed class ExchangeRates : NakedObjectsWithAutomaticRows<ExchangeRate>
{
    [ProtoMember(1)]
    public Guid? ForeignCurrency;

    [ProtoMember(2)]
    public DateTime? Date;

    protected override ExchangeRate[] OnGetRows(ExchangeRate[] rows)
    {
        // Filters apply one after the other, so setting both fields keeps only rows that match the
        // currency and fall on or before Date.
        if (ForeignCurrency.HasValue)
        {
            rows = rows.Where(x => x.Currency == ForeignCurrency.Value).ToArray();
        }
        if (Date.HasValue)
        {
            rows = rows.Where(x => x.Date <= Date.Value).ToArray();
        }
        return base.OnGetRows(rows);
    }

    [Guid("90c13ba2-13ba-4677-a9a7-4ca2f056f27b")]
    [NakedObjectsWithFutureDateWarning.WarnIfFutureDate]
    [WhitespaceNoWrap]
    [Center]
    [MinWidth]
    [Default]
    public DateTime[] GetDate(ExchangeRate[] rows)
    {
        return rows.Select(x => x.Date).ToArray();
    }

    [Guid("009721e9-d4d6-4d66-89b2-e390c127865c")]
    [Default]
    public string[] GetCurrency(ExchangeRate[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A row whose currency key is not found yields null in this column.
        return rows.Select(x => database.SingleOrDefault<ForeignCurrency>(x.Currency)?.GetCodeAndName()).ToArray();
    }

    [Guid("7e73a182-f3fa-4294-a22b-aa256da75fec")]
    [Default]
    public string[] GetRate(ExchangeRate[] rows)
    {
        var database = ApplicationData.Get(FileID);
        var baseCurrency = database.Single<BaseCurrency>();
        return rows.Select(x => ToString(GetRate(database, baseCurrency, x))).ToArray();
    }

    /// <summary>
    /// Returns null for a zero rate or an unknown currency, which ToString turns into an empty
    /// cell. The tuple reads as "Item1 Item2 = Item3 Item4": with a value of 1.2 and no inverse
    /// flag, this gives "1 foreign = 1.2 base". With the inverse flag it gives "1 base = 1.2
    /// foreign".
    /// </summary>
    private Tuple<decimal, Currency, decimal, Currency> GetRate(Database database, BaseCurrency baseCurrency,
        ExchangeRate exchangeRate)
    {
        if (exchangeRate.ExchangeRateValue == decimal.Zero)
        {
            return null;
        }
        var currency = database.SingleOrDefault<ForeignCurrency>(exchangeRate.Currency);
        if (currency == null)
        {
            return null;
        }
        if (exchangeRate.ExchangeRateIsInverse)
        {
            return new Tuple<decimal, Currency, decimal, Currency>(decimal.One, baseCurrency,
                exchangeRate.ExchangeRateValue, currency);
        }
        return new Tuple<decimal, Currency, decimal, Currency>(decimal.One, currency, exchangeRate.ExchangeRateValue,
            baseCurrency);
    }

    private string ToString(Tuple<decimal, Currency, decimal, Currency> rate)
    {
        if (rate == null)
        {
            return null;
        }
        return
            $"{rate.Item1.ToNumberString()} {rate.Item2.GetCode()} = {rate.Item3.ToNumberString()} {rate.Item4.GetCode()}";
    }

    [Guid("7e9961a9-d63f-4f06-a7dd-18c19592f89a")]
    [MinWidth]
    [Center]
    [Default]
    public Tuple<int, BusinessTemplate>[] GetTransactions(ExchangeRate[] rows)
    {
        var referrer = ToUrl();
        var database = ApplicationData.Get(FileID);
        // For each currency, the ascending dates of its positive rates mark where one rate's
        // period ends and the next begins.
        var forward = database.OfType<ExchangeRate>().Where(x => x.Currency != null && x.ExchangeRateValue > decimal.Zero)
            .GroupBy(x => x.Currency.Value)
            .ToDictionary(x => x.Key,
                x => x.Select(a => a.Date).OrderBy(b => b.Date)
                    .ToArray());
        var baseCurrency = database.Single<BaseCurrency>();
        // Each currency's set holds its own key plus the keys of every account, customer, supplier
        // and employee in that currency. A transaction is counted when its Currency value is any
        // member of the set.
        var currencies =
            database.OfType<ForeignCurrency>().ToDictionary(x => x.Key, x => new HashSet<Guid> { x.Key });
        foreach (var x in database.OfType<BankOrCashAccount>()
                     .Where(x => x.Currency != null && currencies.ContainsKey(x.Currency.Value)))
        {
            currencies[x.Currency.Value].Add(x.Key);
        }
        foreach (var x in database.OfType<Customer>() 
                     .Where(x => x.Currency != null && currencies.ContainsKey(x.Currency.Value)))
        {
            currencies[x.Currency.Value].Add(x.Key);
        }
        foreach (var x in database.OfType<Supplier>()
                     .Where(x => x.Currency != null && currencies.ContainsKey(x.Currency.Value)))
        {
            currencies[x.Currency.Value].Add(x.Key);
        }
        foreach (var x in database.OfType<Employee>()
                     .Where(x => x.Currency != null && currencies.ContainsKey(x.Currency.Value)))
        {
            currencies[x.Currency.Value].Add(x.Key);
        }
        
        var results = new List<Tuple<int, BusinessTemplate>>();
        foreach (var exchangeRate in rows)
        {
            // Non-positive rates and unknown currencies still add a null, so results stay the same
            // length as rows.
            if (exchangeRate.ExchangeRateValue <= decimal.Zero)
            {
                results.Add(null);
                continue;
            }
            var foreignCurrency = database.SingleOrDefault<ForeignCurrency>(exchangeRate.Currency);
            if (foreignCurrency == null)
            {
                results.Add(null);
                continue;
            }

            // With rates on Jan 1, Feb 1 and Mar 1, the Feb 1 row counts transactions from Feb 1
            // up to but not including Mar 1. The Jan 1 row has no earlier rate, so its range
            // starts at MinValue and also picks up older transactions.
            var fromDate = DateTime.MinValue;
            if (forward[foreignCurrency.Key].Any(x => x.Date < exchangeRate.Date))
            {
                fromDate = exchangeRate.Date;
            }
            
            // When no later rate exists, FirstOrDefault returns the default DateTime, and the
            // filter below treats that as having no upper bound.
            var toDate = forward[foreignCurrency.Key].FirstOrDefault(x => x > exchangeRate.Date);

            int count = database.OfType<Transaction>().OfType<IForeignCurrencyTransaction>()
                .Where(x => x.Currency != null)
                .Where(x => x.Date >= fromDate)
                .Where(x => toDate == new DateTime() || x.Date < toDate)
                .Where(x => currencies[foreignCurrency.Key].Contains(x.Currency.Value)).Count();

            results.Add(new Tuple<int, BusinessTemplate>(count, new ExchangeRateTransactions
            {
                FileID = FileID,
                ExchangeRate = exchangeRate.Key,
                Referrer = referrer
            }));
        }
        return results.ToArray();
    }
}
