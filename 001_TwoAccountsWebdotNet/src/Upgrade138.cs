/*
 * Turns each old control account for cash accounts into a BalanceSheetAccount with the same Key,
 * Code, Group and Name, with Obsolete_ControlAccount set to true so it stays marked as a control
 * account; the converted records are returned in one list.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete23;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade138(ReadOnlyDatabase objects, string fileId)
        {
            var list = new List<TwoAccountsWebdotNet.Model.Object>();
            
            // Control Account for Cash Accounts
            var cashAccounts = objects.OfType<ControlAccountForCashAccounts23>().ToArray();

            foreach (var account in cashAccounts)
            {
                list.Add(new BalanceSheetAccount()
                {
                    Key = account.Key,
                    Obsolete_ControlAccount = true,
                    Obsolete_Code = account.Code,
                    Group = account.Group,
                    Name = account.Name,
                });
            }

            return list;
        }
    }
}
