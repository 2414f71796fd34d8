/*
 * Sets the exchange rate on every journal entry that has a currency. It prefers the most recent
 * recorded rate for that currency that is dated on or before the entry and has a positive base or
 * counter rate. If there is none, it falls back to the currency's starting rate, or 1. An entry
 * that has neither source is not changed and is not returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade363(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.JournalEntry>().Where(x => x.Currency.HasValue).ToArray())
            {
                // OrderByDescending is stable, so when two rates share the latest date,
                // FirstOrDefault picks the one that comes first in database order.
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == obj.Currency && x.Date <= obj.Date && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

                if (history != null)
                {
                    // A base-type rate is copied as inverse; any other type copies the counter
                    // rate as not inverse.
                    if (history.Obsolete_Type == ExchangeRate.ExchangeRateType.Base)
                    {
                        obj.ExchangeRate = history.Obsolete_BaseRate;
                        obj.ExchangeRateIsInverse = true;
                    }
                    else
                    {
                        obj.ExchangeRate = history.Obsolete_CounterRate;
                        obj.ExchangeRateIsInverse = false;
                    }

                    results.Add(obj);
                }
                else
                {
                    // Currency.Value cannot throw here, because the loop filter kept only entries
                    // whose currency has a value.
                    var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency.Value);

                    if (currency != null)
                    {
                        obj.ExchangeRate = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                        obj.ExchangeRateIsInverse = true;

                        results.Add(obj);
                    }
                }
            }

            return results;
        }
    }
}
