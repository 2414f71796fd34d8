/*
 * Exports a trimmed copy of a business's database file, starting from a chosen date. GET shows a
 * date field, plus a submit button for users who are not readers. POST does the work. It deletes
 * fully settled transactions dated before that date, along with earlier bank reconciliations and
 * their attachments. It replaces them with one opening journal entry for receivable, payable and
 * inventory balances, offset to retained earnings, and locks the earlier periods. All edits go to
 * a temporary backup of the database, and the browser is then redirected to a success page that
 * carries the backup's key.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using HttpFramework.Html;
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using SQLite;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    [ProtoContract]
    sealed class Purge : BusinessTemplate
    {
        internal override string GetTitle() => Strings.Export;

        protected override void InnerGet2()
        {
            using (PostForm(false))
            using (Div())
            {
                using (Div("bg-neutral-100 p-6 border-neutral-200 box-shadow-inset lg:border-x lg:border-b lg:first:rounded-t-lg lg:first:border-t lg:last:rounded-b-lg print:border-0 print:shadow-none print:p-0 dark:bg-slate-800 dark:border-slate-700 dark:shadow-none"))
                using (Div("font-bold text-shadow text-neutral-300 dark:text-gray-400 dark:text-shadow-none"))
                    Write(Strings.Export);

                var user = GetCurrentUser();

                // A null user is not treated as a reader, so the submit button is still rendered.
                var isReadonly = user != null && user.Type == UserType.Reader;

                using (Div("p-8 bg-neutral-50 border border-t-0 box-shadow-inset dark:bg-slate-700 dark:border-slate-600 border-b-0"))
                {
                    using (Div("form-group"))
                    {
                        using (Label(style: "font-size: 12px"))
                            Write(Strings.StartDate);
                        using (Div())
                            InputDate("Date", "form-control", "width: auto");
                    }
                }

                // Readers see the date field but get no button, so the form cannot be posted from
                // this page.
                if (isReadonly)
                    return;
                
                using (Div("p-8 bg-neutral-100 box-shadow-inset border rounded-b-lg"))
                using (Div())
                using (PrimaryButton())
                    Write(Strings.Export);
            }
        }

        protected override async Task InnerPost()
        {
            EnsureCurrentUserNotRestricted();

            var form = await Request.ReadFormAsync();

            // An empty or blank date sends the user back to the GET form without changing
            // anything.
            var dateString = form["Date"].ToString() ?? string.Empty;

            if (string.IsNullOrWhiteSpace(dateString))
            {
                Response.Redirect(ToUrl());
                return;
            }

            // Expects the date input's year-month-day form, split on hyphens. A non-numeric part
            // makes int.Parse throw, and fewer than three parts makes the indexing below throw.
            var dateSegments = dateString.Split('-').Select(x => int.Parse(x)).ToArray();

            var date = new DateTime(dateSegments[0], dateSegments[1], dateSegments[2]);

            var db = ApplicationData.Get(FileID);

            var baseCurrency = db.Single<BaseCurrency>();

            var transactions = db.OfType<Transaction>().ToArray();

            // Holds keys of sales and purchase invoices that still have a balance before the
            // chosen date. Their transactions are kept instead of being rolled into the opening
            // entry.
            var unpaidInvoices = new HashSet<Guid>();

            foreach (var x in new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices()
                         .Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.SalesInvoice != null &&
                                     x.Date < date).GroupBy(x => x.SalesInvoice))
            {
                // Lines for one invoice that net to zero mean it was settled: an invoice of 100
                // with a payment of -100 sums to 0 and is not added, while a 60 payment leaves 40
                // and the invoice is kept.
                if (x.Sum(x => x.AccountAmount) != 0)
                    unpaidInvoices.Add(x.Key.Key);
            }

            foreach (var x in new GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices()
                         .Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.PurchaseInvoice != null &&
                                     x.Date < date).GroupBy(x => x.PurchaseInvoice))
            {
                if (x.Sum(x => x.AccountAmount) != 0)
                    unpaidInvoices.Add(x.Key.Key);
            }

            // A transaction is removed only if it is not an open invoice, has at least one ledger
            // line, and every line is dated after DateTime.MinValue and strictly before the chosen
            // date. A single undated or later line keeps the whole transaction.
            var transactionsToDelete = transactions
                .Where(x => !unpaidInvoices.Contains(x.Key))
                .Where(x => x.GetGeneralLedgerTransactions(db).Any())
                .Where(x => x.GetGeneralLedgerTransactions(db).All(a => a.Date > DateTime.MinValue && a.Date < date))
                .ToArray();

            var objectsToDelete = transactionsToDelete.Select(x => x.Key).ToList();

            var objectsToSave = new List<TwoAccountsWebdotNet.Model.Object>();

            // Only ledger transactions feed the balance rollup; their lines are reused for
            // receivables, payables and inventory below.
            var lines = transactionsToDelete.Where(x => x.IsGeneralLedgerTransaction()).SelectMany(x => x.GetGeneralLedgerTransactions(db)).ToArray();

            var journalLines = new List<TwoAccountsWebdotNet.Model.JournalEntry.Line>();

            // Receivable and payable balances are carried forward per customer or supplier within
            // each balance sheet account, and groups that net to zero produce no line.
            foreach (var x in lines.GroupBy(x => x.BalanceSheetAccount))
            {
                if (x.Key.IsAccountsReceivable)
                {
                    foreach (var y in x.GroupBy(x => x.Customer))
                    {
                        var total = y.Sum(a => a.AccountAmount);

                        // The receivable total is posted as a negated credit: a total of 250
                        // becomes Credit -250.
                        if (total != 0)
                        {
                            Serializer.DeepClone(y.Key).Key = y.Key.Key;

                            journalLines.Add(new()
                            {
                                Account = x.Key.Key,
                                AccountsReceivableCustomer = y.Key.Key,
                                Credit = total * -1,
                            });
                        }
                    }
                }

                if (x.Key.IsAccountsPayable)
                {
                    foreach (var y in x.GroupBy(x => x.Supplier))
                    {
                        var total = y.Sum(a => a.AccountAmount);

                        // The payable total goes straight into Debit with its sign unchanged: a
                        // total of -300 becomes Debit -300.
                        if (total != 0)
                        {
                            Serializer.DeepClone(y.Key).Key = y.Key.Key;

                            journalLines.Add(new()
                            {
                                Account = x.Key.Key,
                                AccountsPayableSupplier = y.Key.Key,
                                Debit = total,
                            });
                        }
                    }
                }
            }

            // For each inventory item, the value comes from inventory-on-hand lines in base
            // currency. Quantities are summed per location, skipping tax lines.
            foreach (var x in lines.Where(x => x.InventoryItem != null).GroupBy(x => x.InventoryItem))
            {
                var total = x.Where(x => x.GeneralLedgerAccount.IsInventoryOnHand).Sum(x => x.BaseAmount);

                var detail = x.Where(x => x.Qty.HasValue && !x.IsTaxTransaction).GroupBy(x => x.InventoryLocation).Select(x => new Tuple<Guid?, decimal>(x.Key?.Key, x.Sum(y => y.Qty!.Value))).ToArray();

                // Items with no value and zero quantity at every location are left out of the
                // opening entry.
                if ((total == 0) && detail.All(x => x.Item2 == 0))
                    continue;

                // With a value, one line carries the amount and separate lines carry each
                // location's quantity. Without a value, only the quantity lines are added.
                if (total != 0)
                {
                    journalLines.Add(new()
                    {
                        Account = db.Single<BalanceSheetInventoryOnHandAccount>().Key,
                        InventoryItem = x.Key.Key,
                        Debit = total,
                    });

                    foreach (var y in detail)
                    {
                        journalLines.Add(new()
                        {
                            Account = db.Single<BalanceSheetInventoryOnHandAccount>().Key,
                            InventoryItem = x.Key.Key,
                            InventoryLocation = y.Item1,
                            Qty = y.Item2,
                        });
                    }
                }
                else
                {
                    foreach (var y in detail)
                    {
                        journalLines.Add(new()
                        {
                            Account = db.Single<BalanceSheetInventoryOnHandAccount>().Key,
                            InventoryItem = x.Key.Key,
                            InventoryLocation = y.Item1,
                            Qty = y.Item2,
                        });
                    }
                }
            }

            if (journalLines.Any())
            {
                // The balancing amount is the sum of debit minus credit across all lines. An AR
                // line with Credit -250 and an inventory line with Debit 500 give 250 + 500 = 750,
                // credited to retained earnings so that debits equal credits.
                var retainedEarnings = journalLines.Sum(x => x.Debit - x.Credit);

                journalLines.Add(new()
                {
                    Account = db.Single<BalanceSheetRetainedEarningsAccount>().Key,
                    Credit = retainedEarnings,
                });

                var hasQty = journalLines.Any(x => x.Qty != 0);

                // The opening entry is dated on the chosen date itself and gets a new key.
                objectsToSave.Add(new JournalEntry()
                {
                    Date = date,
                    Narration = Strings.StartingBalances,
                    Lines = journalLines.ToArray(),
                    QuantityColumn = hasQty,
                    Key = Guid.NewGuid(),
                });
            }

            // Reusing the existing lock date's key makes InsertOrReplace overwrite that record,
            // locking everything up to the day before the chosen date.
            objectsToSave.Add(new LockDate()
            {
                Key = db.Single<LockDate>().Key,
                LockAccountingPeriods = true,
                Date = date.AddDays(-1),
            });

            // Earlier bank reconciliations are added before attachments are collected, so their
            // attachments are removed too.
            objectsToDelete.AddRange(db.OfType<BankReconciliation>().Where(x => x.Date < date).Select(x => x.Key));

            var attachmentsToDelete = db.OfType<Attachment>().Where(x => x.Object.HasValue && objectsToDelete.Contains(x.Object.Value)).Select(x => x.Key).ToArray();

            objectsToDelete.AddRange(attachmentsToDelete);

            // This is the live database file. It is only read here, through the backup.
            var path = Path.Combine(ApplicationData.BaseDirectory, $"{FileID}.LanlaToWebdotNet");

            var key = Guid.NewGuid();

            // The new key names the temporary copy and is later passed to the success page.
            var path2 = Path.Combine(Path.GetTempPath(), $"{key}.LanlaToWebdotNet");

            // SQLite's backup copies the live file, so every following change applies only to the
            // copy.
            using (var db2 = new SQLiteConnection(path))
            {
                db2.Backup(path2);
            }

            using (var db2 = new SQLiteConnection(path2))
            {
                db2.BeginTransaction();

                // The change table is dropped from the copy as part of the same transaction as the
                // deletions and inserts.
                db2.DropTable<ApplicationData.Change>();

                foreach (var x in objectsToDelete)
                    db2.Delete<ApplicationData.Object>(x);

                foreach (var x in objectsToSave)
                    db2.InsertOrReplace(ApplicationData.Object.From(x));

                // Attachment blobs are keyed by the attachment's own key, while images are deleted
                // by the keys of all removed objects.
                foreach (var x in attachmentsToDelete)
                    db2.Delete<ApplicationData.Blob>(x);

                foreach (var x in objectsToDelete)
                    db2.Delete<ApplicationData.Image>(x);

                db2.Commit();

                // VACUUM runs after Commit because SQLite cannot vacuum inside a transaction; it
                // shrinks the copy after the deletions.
                db2.Execute("VACUUM");
            }

            // The download name combines the file ID, the start-date label and the chosen date in
            // year-month-day form.
            var filename = $"{FileID} - {Strings.StartDate} - {date.ToString("yyyy-MM-dd")}.LanlaToWebdotNet";

            Response.Redirect(new PurgeSuccess()
            {
                FileID = FileID,
                Key = key,
                Filename = filename,
            }.ToUrl());
        }

        public sealed class FormData
        {
            public string Date;
        }

        [ProtoMember(1)]
        public bool InvalidDate;
    }
}
