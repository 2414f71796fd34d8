/*
 * Gives each bank or cash account that has a nonzero old starting balance an exchange rate taken
 * from its currency's starting rate, stores it as an inverse rate, and returns only the accounts
 * it changed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade361(ReadOnlyDatabase objects, string fileid)
        {
            var results = new List<TwoAccountsWebdotNet.Model.Object>();

            foreach (var obj in objects.OfType<TwoAccountsWebdotNet.Model.BankOrCashAccount>().Where(x => x.Obsolete_StartingBalance2 != 0))
            {
                var currency = objects.SingleOrDefault<ForeignCurrency>(obj.Currency);
                
                // An account whose currency key does not resolve to a foreign currency is left
                // unchanged and is not returned.
                if (currency != null)
                {
                    // A starting rate of zero or less falls back to 1; for example, 0 gives 1 and
                    // 1.25 stays 1.25.
                    obj.Obsolete_ExchangeRate2 = currency.Obsolete_StartingExchangeRate > 0 ? currency.Obsolete_StartingExchangeRate : 1;
                    obj.Obsolete_ExchangeRateIsInverse2 = true;

                    results.Add(obj);
                }
            }
            
            return results;
        }
    }
}
