/*
 * Sets exchange rates on payslips whose employee has a currency, because payslips take their
 * currency from the employee. It first builds a map from employee key to currency, then reuses the
 * latest-rate-or-starting-rate lookup for each qualifying payslip. Only payslips that received a
 * rate are returned.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade365(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            // ToDictionary throws if two employees with a currency share the same key.
            var foreignCurrencyEmployees = objects.OfType<TwoAccountsWebdotNet.Model.Employee>().Where(x => x.Currency.HasValue).ToDictionary(x => x.Key, x => x.Currency.Value);

            // Payslips with no employee, or whose employee has no currency, are skipped and never
            // returned.
            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.Payslip>().Where(x => x.employee.HasValue && foreignCurrencyEmployees.ContainsKey(x.employee.Value)).ToArray())
            {
                var currency = foreignCurrencyEmployees[obj.employee.Value];
                // Rates are matched to the payslip's own date, not to anything stored on the
                // employee.
                var history = objects.OfType<ExchangeRate>().Where(x => x.Currency == currency && x.Date <= obj.Date && (x.Obsolete_BaseRate > 0 || x.Obsolete_CounterRate > 0)).OrderByDescending(x => x.Date).FirstOrDefault();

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
                    // With no usable recorded rate, the employee's currency is looked up directly;
                    // if that currency is missing, the payslip stays unchanged.
                    var foreignCurrency = objects.SingleOrDefault<ForeignCurrency>(currency);

                    if (foreignCurrency != null)
                    {
                        // A starting rate that is zero or negative is replaced by 1.
                        obj.ExchangeRate = foreignCurrency.Obsolete_StartingExchangeRate > 0 ? foreignCurrency.Obsolete_StartingExchangeRate : 1;
                        obj.ExchangeRateIsInverse = true;

                        results.Add(obj);
                    }
                }
            }

            return results;
        }
    }
}
