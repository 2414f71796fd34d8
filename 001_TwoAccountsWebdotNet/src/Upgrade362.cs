/*
 * Fills opening-balance exchange rates for customers, suppliers, employees and special accounts,
 * in four separate passes over the same database. Each pass keeps records whose old starting
 * balance is nonzero and looks up their currency as a foreign currency. When the currency is
 * found, it copies that currency's starting rate, or 1 if the rate is not positive, into the old
 * rate field and sets the inverse flag. All changed records go into one shared list.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade362(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.Customer>().Where(x => x.Obsolete_StartingBalance2 != 0))
            {
                var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency);

                // A currency key with no matching foreign currency leaves the record untouched and
                // out of the results.
                if (currency != null)
                {
                    obj.Obsolete_ExchangeRate2 = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_ExchangeRateIsInverse2 = true;

                    results.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.Supplier>().Where(x => x.Obsolete_StartingBalance2 != 0))
            {
                var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency);

                if (currency != null)
                {
                    obj.Obsolete_ExchangeRate2 = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_ExchangeRateIsInverse2 = true;

                    results.Add(obj);
                }
            }

            // Employees are filtered on StartingBalanceAmount2 rather than StartingBalance2,
            // unlike the other three passes.
            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.Employee>().Where(x => x.Obsolete_StartingBalanceAmount2 != 0))
            {
                var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency);

                if (currency != null)
                {
                    obj.Obsolete_ExchangeRate2 = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_ExchangeRateIsInverse2 = true;

                    results.Add(obj);
                }
            }

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.SpecialAccount>().Where(x => x.Obsolete_StartingBalance2 != 0))
            {
                var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency);

                if (currency != null)
                {
                    obj.Obsolete_ExchangeRate2 = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_ExchangeRateIsInverse2 = true;

                    results.Add(obj);
                }
            }

            // The list can hold all four record types, ordered pass by pass: customers first, then
            // suppliers, employees and special accounts.
            return results;
        }
    }
}
