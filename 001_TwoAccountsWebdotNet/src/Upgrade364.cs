/*
 * Repeats the journal-entry rate fill for expense claims that carry a currency, and returns only
 * the claims it set. The rate comes from the latest usable recorded rate on or before the claim
 * date, else the currency's starting rate, else 1.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade364(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            // ToArray takes a snapshot of the matching claims before any of them is modified.
            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.ExpenseClaim>().Where(x => x.Currency.HasValue).ToArray())
            {
                // Only rates dated on or before the claim count; with rates on days 3 and 10 and a
                // claim on day 5, the day-3 rate wins. Records whose base and counter rates are
                // both zero are ignored.
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == obj.Currency && x.Date <= obj.Date && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

                if (history != null)
                {
                    // Base type means the base rate is used as an inverse rate; otherwise the
                    // counter rate is used directly.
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
                    var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency.Value);

                    if (currency != null)
                    {
                        // A non-positive starting rate becomes 1, so the claim always gets a rate
                        // when its currency exists.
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
