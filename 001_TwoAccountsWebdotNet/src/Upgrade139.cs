/*
 * Converts the Amount on payment, receipt and expense claim lines from a line total into a
 * per-unit amount. Each document's lines are walked once, and the Clone(false) of every non-null
 * line goes into a new list that is stored in Obsolete_Lines. A document is returned only when at
 * least one of its lines has a Qty. Because the query skips documents whose Obsolete_Lines is
 * already set, a document converted once is not picked up again by this query.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete33;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete76;

namespace TwoAccountsWebdotNet
{
    public static partial class Upgrade
    {
        private static IEnumerable<Object> Upgrade139(ReadOnlyDatabase objects, string fileId)
        {
            var list = new List<TwoAccountsWebdotNet.Model.Object>();

            // PAYMENTS
            foreach (var item in objects.OfType<Payment33>()
                .Where(x => x.Obsolete_Lines == null && x.Lines != null).ToArray())
            {
                // Stays false when no line has a Qty, so documents made only of quantity-less
                // lines are left out of the result.
                bool updated = false;
                var lines = new List<TransactionLine>();
                foreach (var line in item.Lines)
                {
                    if (line != null)
                    {
                        // Clone(false) is called before Qty or Amount is altered below, so the
                        // list stored in Obsolete_Lines receives each line as it stood before
                        // conversion.
                        lines.Add(line.Clone(false));
                        if (line.Qty != null)
                        {
                            updated = true;
                            // A zero quantity cannot be divided by, so the quantity is cleared and
                            // the amount kept; for example Amount 50 with Qty 0 ends as Amount 50
                            // with no Qty.
                            if (line.Qty.Value == 0)
                            {
                                line.Qty = null;
                            }
                            else
                            {
                                // Example: Amount 120 with Qty 4 becomes Amount 30, the amount for
                                // one unit, while Qty stays 4.
                                line.Amount = line.Amount / line.Qty.Value;
                            }
                        }
                    }
                }

                if (updated)
                {
                    item.Obsolete_Lines = lines.ToArray();
                    list.Add(item);
                }
            }

            // RECEIPTS
            foreach (var item in objects.OfType<Receipt33>()
                .Where(x => x.Obsolete_Lines == null && x.Lines != null).ToArray())
            {
                bool updated = false;
                var lines = new List<TransactionLine>();
                foreach (var line in item.Lines)
                {
                    if (line != null)
                    {
                        lines.Add(line.Clone(false));
                        if (line.Qty != null)
                        {
                            updated = true;
                            if (line.Qty.Value == 0)
                            {
                                line.Qty = null;
                            }
                            else
                            {
                                line.Amount = line.Amount / line.Qty.Value;
                            }
                        }
                    }
                }

                if (updated)
                {
                    item.Obsolete_Lines = lines.ToArray();
                    list.Add(item);
                }
            }


            // EXPENSE CLAIMS
            foreach (var item in objects.OfType<ExpenseClaim>()
                .Where(x => x.Obsolete_Lines == null && x.Lines != null).ToArray())
            {
                // Expense claims follow the same steps as payments and receipts, but the lines
                // walked are taken from Obsolete_Lines2.
                bool updated = false;
                var lines = new List<TransactionLine>();
                foreach (var line in item.Obsolete_Lines2)
                {
                    if (line != null)
                    {
                        lines.Add(line.Clone(false));
                        if (line.Qty != null)
                        {
                            updated = true;
                            if (line.Qty.Value == 0)
                            {
                                line.Qty = null;
                            }
                            else
                            {
                                line.Amount = line.Amount / line.Qty.Value;
                            }
                        }
                    }
                }

                if (updated)
                {
                    item.Obsolete_Lines = lines.ToArray();
                    list.Add(item);
                }
            }

            return list;
        }
    }
}
