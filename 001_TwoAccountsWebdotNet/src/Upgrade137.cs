/*
 * Replaces each old cash account and bank account with a single BankOrCashAccount record that
 * keeps the old Key. Cash accounts are marked CashOnHand and bank accounts CashAtBank. The two
 * loops are independent and both add to the one list that is returned.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete22;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade137(ReadOnlyDatabase objects, string fileId)
        {
            // Bank and Cash Accounts
            var list = new List<TwoAccountsWebdotNet.Model.Object>();

            //Cash Accounts
            var cashAccounts = objects
                .OfType<CashAccount22>()
                .ToArray();

            // Every cash account is converted and none is filtered out, so a file with no cash
            // accounts adds nothing here.
            foreach (var cashAccount in cashAccounts)
            {
                list.Add(new BankOrCashAccount()
                {
                    Key = cashAccount.Key,
                    Obsolete_Type = Model.Enums.CashAccountType.CashOnHand,
                    Currency = cashAccount.Currency,
                    Name = cashAccount.Name,
                    Obsolete_HasStartingBalance = cashAccount.HasStartingBalance,
                    Obsolete_StartingBalance2 = cashAccount.StartingBalance
                });
            }


            // Bank Accounts
            var bankAccounts = objects
                .OfType<BankAccount22>()
                .ToArray();

            // Bank accounts carry the same fields as cash accounts plus account number,
            // institution and credit limit, so only this loop fills those properties.
            foreach (var bankAccount in bankAccounts)
            {
                // GetValueOrDefault turns a missing credit limit into the default value of its
                // type instead of passing null on, and the same Key lets the new record stand
                // where the bank account stood.
                list.Add(new BankOrCashAccount()
                {
                    Key = bankAccount.Key,
                    Obsolete_Type = Model.Enums.CashAccountType.CashAtBank,
                    Currency = bankAccount.Currency,
                    Name = bankAccount.Name,
                    Obsolete_HasStartingBalance = bankAccount.HasStartingBalance,
                    Obsolete_StartingBalance2 = bankAccount.StartingBalance,
                    Obsolete_AccountNumber = bankAccount.AccountNumber,
                    Obsolete_FinancialInsitution = bankAccount.FinancialInstitution,
                    CreditLimit = bankAccount.CreditLimit.GetValueOrDefault(),
                });
            }

            return list;
        }
    }
}
