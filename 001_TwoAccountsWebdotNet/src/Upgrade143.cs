/*
 * Points the Item field of inventory lines at the item recorded in Obsolete_InventoryItem across
 * eleven document types. One shared delegate, updateLines, walks a line array and copies the value
 * for every line posted to InventorySales or InventoryOnHand, reporting whether any line matched.
 * Each document type is then fed through it, and a document is added to the returned list only
 * when the delegate reports a match. Lines on other accounts keep whatever Item they had.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete33;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete76;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {

        // We only need to change Lines that have Inventory Sales or Inventory on Hand accounts to use the Item property instead of the Obsolete_InventoryItem property
        private static IEnumerable<TwoAccountsWebdotNet.Model.Object> Upgrade143(ReadOnlyDatabase objects, string fileId) // Once Inventory Item Selection
        {
            var list = new List<TwoAccountsWebdotNet.Model.Object>();

            // Defined once so every document type applies the same account test; it changes lines
            // in place, and its return value is the only signal of whether the owning document is
            // returned.
            Func<TransactionLine[], bool> updateLines = lines =>
            {
                var updated = false;
                // A null array returns false, so documents without lines are not returned.
                if (lines != null)
                {
                    foreach (var line in lines)
                    {
                        if (line != null)
                        {
                            if (line.Account == AccountKeys.InventorySales || line.Account == AccountKeys.InventoryOnHand)
                            {
                                // A line counts as updated whenever its account matches, whatever
                                // value Obsolete_InventoryItem holds.
                                updated = true;
                                line.Item = line.Obsolete_InventoryItem;
                            }
                        }
                    }
                }

                return updated;
            };
            

            // Payments
            foreach (var item in objects.OfType<Payment33>().ToArray())
            {
                if (updateLines(item.Lines))
                    list.Add(item);
            }

            // Receipt
            foreach (var item in objects.OfType<Receipt33>().ToArray())
            {
                if (updateLines(item.Lines))
                    list.Add(item);
            }

            // Expense Claim
            foreach (var item in objects.OfType<ExpenseClaim>().ToArray())
            {
                // Expense claims keep their lines in Obsolete_Lines2, payments and receipts in
                // Lines, and the remaining documents in Obsolete_Lines, so each loop passes the
                // array that holds its lines.
                if (updateLines(item.Obsolete_Lines2))
                    list.Add(item);
            }

            // Sales Invoice
            foreach (var item in objects.OfType<SalesInvoice>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Credit Note
            foreach (var item in objects.OfType<CreditNote>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Sales Quote
            foreach (var item in objects.OfType<SalesQuote>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Sales Order
            foreach (var item in objects.OfType<SalesOrder>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Delivery Note
            foreach (var item in objects.OfType<DeliveryNote>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Purchase Invoice
            foreach (var item in objects.OfType<PurchaseInvoice>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Debit Note
            foreach (var item in objects.OfType<DebitNote>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            // Purchase Order
            foreach (var item in objects.OfType<PurchaseOrder>().ToArray())
            {
                if (updateLines(item.Obsolete_Lines))
                    list.Add(item);
            }

            return list;
        }
    }
}
