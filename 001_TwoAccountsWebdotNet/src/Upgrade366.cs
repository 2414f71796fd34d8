/*
 * Gives every foreign currency whose old default rate is zero a default rate, and returns every
 * such currency. The default comes from the currency's most recent usable recorded rate. If there
 * is none, it falls back to the currency's own starting rate, or 1. Unlike the document steps, no
 * date limit applies.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade366(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.ForeignCurrency>().Where(x => x.Obsolete_DefaultExchangeRate == 0).ToArray())
            {
                // Rates of any date are considered, and rates whose base and counter values are
                // both zero are skipped.
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == obj.Key && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

                if (history != null)
                {
                    if (history.Obsolete_Type == ExchangeRate.ExchangeRateType.Base)
                    {
                        obj.Obsolete_DefaultExchangeRate = history.Obsolete_BaseRate;
                        obj.Obsolete_DefaultExchangeRateIsInverse = true;
                    }
                    else
                    {
                        obj.Obsolete_DefaultExchangeRate = history.Obsolete_CounterRate;
                        obj.Obsolete_DefaultExchangeRateIsInverse = false;
                    }
                }
                else
                {
                    // With no history, the currency's own starting rate is used directly, since
                    // the currency is the object being changed.
                    obj.Obsolete_DefaultExchangeRate = obj.Obsolete_StartingExchangeRate > 0 ? obj.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_DefaultExchangeRateIsInverse = true;
                }

                // Every currency that matched the filter is returned, whichever branch set its
                // rate.
                results.Add(obj);
            }

            return results;
        }
    }
}
