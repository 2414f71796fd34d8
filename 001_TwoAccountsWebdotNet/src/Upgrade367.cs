/*
 * Sets exchange rates on purchase invoices and debit notes whose supplier has a currency. It
 * builds a supplier-to-currency map once and shares it between two passes, invoices first and then
 * debit notes. Each document gets the latest usable recorded rate on or before its issue date, or
 * else the currency's starting rate, or 1. Documents whose currency has neither source stay
 * unchanged and are not returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade367(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            // Suppliers without a currency are left out of the map, so their documents never
            // qualify; a duplicate supplier key makes ToDictionary throw.
            var foreignCurrencySuppliers = objects.OfType<TwoAccountsWebdotNet.Model.Supplier>().Where(x => x.Currency.HasValue).ToDictionary(x => x.Key, x => x.Currency.Value);

            // Both the supplier reference and the map lookup must succeed; a document that points
            // to an unknown supplier is skipped.
            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.PurchaseInvoice>().Where(x => x.Supplier.HasValue && foreignCurrencySuppliers.ContainsKey(x.Supplier.Value)).ToArray())
            {
                var currency = foreignCurrencySuppliers[obj.Supplier.Value];
                // Issue date is the cutoff; for example, rates on days 2 and 8 with an invoice
                // issued on day 8 pick the day-8 rate, because the comparison includes equal
                // dates.
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == currency && x.Date <= obj.IssueDate && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

                if (history != null)
                {
                    // Base-type rates are stored as inverse and counter-type rates as direct.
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
                    // When no recorded rate applies, the supplier's currency must still exist as a
                    // foreign currency for a rate to be set.
                    var foreignCurrency = objects.SingleOrDefault<ForeignCurrency>(currency);

                    if (foreignCurrency != null)
                    {
                        obj.ExchangeRate = foreignCurrency.Obsolete_StartingExchangeRate > 0 ? foreignCurrency.Obsolete_StartingExchangeRate : 1;
                        obj.ExchangeRateIsInverse = true;

                        results.Add(obj);
                    }
                }
            }

            // Debit notes go through exactly the same steps as invoices, using the same supplier
            // map and the same issue-date cutoff.
            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.DebitNote>().Where(x => x.Supplier.HasValue && foreignCurrencySuppliers.ContainsKey(x.Supplier.Value)).ToArray())
            {
                var currency = foreignCurrencySuppliers[obj.Supplier.Value];
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == currency && x.Date <= obj.IssueDate && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

                if (history != null)
                {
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
                    var foreignCurrency = objects.SingleOrDefault<ForeignCurrency>(currency);

                    if (foreignCurrency != null)
                    {
                        // As with invoices, a starting rate that is not positive becomes 1.
                        obj.ExchangeRate = foreignCurrency.Obsolete_StartingExchangeRate > 0 ? foreignCurrency.Obsolete_StartingExchangeRate : 1;
                        obj.ExchangeRateIsInverse = true;

                        results.Add(obj);
                    }
                }
            }

            // Invoices come first in the results, followed by debit notes.
            return results;
        }
    }
}
