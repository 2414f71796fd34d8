/*
 * Moves every journal entry line posted to the InventorySales account onto the InventoryOnHand
 * account, changing the line in place. Only entries with at least one moved line are returned;
 * entries without Lines are skipped by the query and null lines are passed over.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade140(ReadOnlyDatabase objects, string fileId) // Inventory Balance Sheet Section
        {
            var list = new List<TwoAccountsWebdotNet.Model.Object>();


            // Journal Entries
            foreach (var item in objects.OfType<JournalEntry>()
                .Where(x => x.Lines != null).ToArray())
            {
                // Set when any line is moved, so entries with nothing to move are not returned.
                var updated = false;
                foreach (var line in item.Lines)
                {
                    if (line != null)
                    {
                        if (line.Account == AccountKeys.InventorySales)
                        {
                            updated = true;
                            line.Account = AccountKeys.InventoryOnHand;
                        }
                    }
                }

                if (updated)
                {
                    list.Add(item);
                }
            }
            
            return list;
        }
    }
}
