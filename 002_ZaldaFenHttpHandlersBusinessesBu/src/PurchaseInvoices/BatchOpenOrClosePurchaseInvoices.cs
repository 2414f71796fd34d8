/*
 * Lists purchase invoices whose closed flag disagrees with their balance, and lets the user flip
 * that flag for many invoices at once. GetRows first builds one Item per balancing ledger
 * transaction of each invoice. It then replaces each balance with the accounts-payable total from
 * automatic matching, where one exists. Next it sorts the rows and keeps only closed invoices that
 * still have a balance and open invoices with nothing due. CustomBatchOperation toggles
 * ClosedInvoice on the chosen keys and saves all changed invoices in one Process call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Object = TwoAccountsWebdotNet.Model.Object;
using PurchaseInvoice = TwoAccountsWebdotNet.Model.PurchaseInvoice;
using Supplier = TwoAccountsWebdotNet.Model.Supplier;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    [ProtoContract]
    internal sealed class BatchOpenOrClosePurchaseInvoices : Table
    {
        internal override string GetTitle() => Strings.BatchOpenOrCloseInvoices;
        protected override Column[] GetColumns() => new[]
        {
            new Column("invoiceDate") { Name = Strings.InvoiceDate, Type = typeof(DateTime) },
            new Column("reference") { Name = "#", Type = typeof(int), IsOptional = true },
            new Column("supplier") { Name = Strings.Supplier, },
            new Column("description") { Name = Strings.Description, IsOptional = true },
            new Column("invoiceTotal") { Name = Strings.InvoiceTotal, Type = typeof(decimal), Sum = true },
            new Column("balance") { Name = Strings.BalanceDue, Type = typeof(decimal), IsBold = true, Sum = true },
            new Column("status") { Name = Strings.ClosedInvoice, Type = typeof(int), IsBold = true },
        };


        protected override IEnumerable<Row> GetRows()
        {
            var database = ApplicationData.Get(FileID);
            // Both amounts are negated, so a balancing transaction with AccountAmount -150 gives
            // BalanceDue 150.
            var rows = database.OfType<PurchaseInvoice>()
                .SelectMany(x => x.GetGeneralLedgerTransactions(database))
                .Where(x => x.IsBalancing)
                .Select(x => new Item
                {
                    Supplier = x.Supplier,
                    PurchaseInvoice = x.PurchaseInvoiceAsTransaction,
                    InvoiceTotal = x.TransactionAmount * -1,
                    BalanceDue = x.AccountAmount * -1,
                    Currency = x.AccountCurrency,
                    PurchaseOrder = x.PurchaseOrder?.Key,
                })
                .ToArray();

            // Sums AccountAmount per invoice over accounts-payable lines after automatic matching,
            // then negates it; lines of -100 and +40 give a balance of 60.
            var purchaseInvoices = new GeneralLedger(FileID)
                .AutomaticallyMatchPurchaseInvoices(null)
                .Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.PurchaseInvoice is not null)
                .GroupBy(x => x.PurchaseInvoice)
                .ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount) * -1);

            foreach (var item in rows)
            {
                // Invoices with no matched accounts-payable lines keep the balance taken from
                // their balancing transaction.
                if (purchaseInvoices.ContainsKey(item.PurchaseInvoice))
                {
                    item.BalanceDue = purchaseInvoices[item.PurchaseInvoice];
                }
            }

            // Negative balances come first, then positive ones, then zero. Within each group the
            // newest issue date comes first. The reference is left-padded to ten zeros so that
            // text order matches numeric order: "12" becomes "0000000012" and sorts before
            // "0000000007". A null reference pads to all zeros.
            rows = rows
                .OrderByDescending(x => x.BalanceDue < 0)
                .ThenByDescending(x => x.BalanceDue > 0)
                .ThenByDescending(x => x.PurchaseInvoice.IssueDate)
                .ThenByDescending(x => (x.PurchaseInvoice.Reference ?? "").PadLeft(10, '0'))
                .ToArray();

            var result = new List<Row>();
            foreach (var item in rows)
            {
                // A closed invoice with nothing due is already consistent, so it is left out.
                if (item.BalanceDue == 0 && item.PurchaseInvoice.ClosedInvoice)
                {
                    continue;
                }

                // An open invoice with a balance is also consistent. Only closed-with-balance and
                // open-with-zero rows reach the table.
                if (item.BalanceDue != 0 && !item.PurchaseInvoice.ClosedInvoice)
                {
                    continue;
                }
                // Cells must stay in the same order as the columns from GetColumns.
                result.Add(new Row
                {
                    Edit = new PurchaseInvoiceForm { FileID = FileID, Key = item.PurchaseInvoice.Key },
                    Cells = new[]
                    {
                        new Cell { Value = item.PurchaseInvoice.IssueDate },
                        new Cell { Value = item.PurchaseInvoice.Reference },
                        new Cell { Value = item.Supplier?.Name, },
                        new Cell { Value = item.PurchaseInvoice.Description },
                        new Cell { Value = new CurrencyAmount(item.InvoiceTotal, item.Currency, false) },
                        new Cell { Value = new CurrencyAmount(item.BalanceDue, item.Currency, false) },
                        new Cell { Value = item.PurchaseInvoice.ClosedInvoice ? Strings.IsChecked : Strings.IsNotChecked, IsFlagged = true },
                    }
                });
            }
            return result;
        }


        /// <summary>
        /// Per-row holder used between aggregation and row output; BalanceDue may be overwritten by
        /// the matched total.
        /// </summary>
        public sealed class Item
        {
            public Supplier Supplier;
            public PurchaseInvoice PurchaseInvoice;
            public Guid? PurchaseOrder;
            public decimal InvoiceTotal;
            public decimal BalanceDue;
            public Currency Currency;
        }

        protected override string GetCustomBatchOperationName() => Strings.BatchOpenOrCloseInvoices;

        /// <summary>
        /// Each key that resolves to an invoice has ClosedInvoice inverted, and keys with no
        /// invoice are ignored. All changed objects are passed together to Process with the current
        /// user name.
        /// </summary>
        protected override void CustomBatchOperation(Guid[] keys)
        {
            var objects = new List<Object>();
            foreach (var key in keys)
            {
                var purchaseInvoice = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(key);
                if (purchaseInvoice is not null)
                {
                    purchaseInvoice.ClosedInvoice = !purchaseInvoice.ClosedInvoice;
                    objects.Add(purchaseInvoice);
                }
            }
            ApplicationData.Process(FileID, objects.ToArray(), GetUserName());
        }
    }
}
