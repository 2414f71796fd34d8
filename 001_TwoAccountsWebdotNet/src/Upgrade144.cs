/*
 * Copies the inventory item held in Obsolete_InventoryItem into Item on journal entry lines,
 * taking the underlying value of the nullable field. Lines without an inventory item are left
 * alone, and only journal entries with at least one copied item are returned.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade144(ReadOnlyDatabase objects, string fileId)
        {
            var list = new List<TwoAccountsWebdotNet.Model.Object>();


            // Journal Entries
            foreach (var item in objects.OfType<JournalEntry>()
                .Where(x => x.Obsolete_Lines != null).ToArray())
            {
                var updated = false;
                foreach (var line in item.Obsolete_Lines)
                {
                    // Testing for null first is what lets the Value read below succeed.
                    if (line != null && line.Obsolete_InventoryItem != null)
                    {
                        updated = true;
                        line.Item = line.Obsolete_InventoryItem.Value;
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
