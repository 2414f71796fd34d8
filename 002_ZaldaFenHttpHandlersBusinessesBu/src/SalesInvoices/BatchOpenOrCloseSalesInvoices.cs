/*
 * Lists sales invoices whose closed flag disagrees with their accounts-receivable balance, and
 * lets the user toggle that flag for a batch of selected invoices. GetRows takes each invoice's
 * balancing ledger transaction and then replaces its balance with the sum from automatically
 * matched receivable entries where one exists. It sorts the results and keeps only the rows that
 * disagree. CustomBatchOperation flips ClosedInvoice on each selected key and saves all the
 * changed invoices in a single ApplicationData.Process call under the current user's name.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using Globalization = TwoAccountsWebdotNet.Globalization;
using Query = TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices
{
    [ProtoContract]
    sealed class BatchOpenOrCloseSalesInvoices : Table
    {
        internal override string GetTitle()
        {
            return Globalization.Strings.BatchOpenOrCloseInvoices;
        }

        protected override Table.Column[] GetColumns()
        {
            return new Table.Column[] 
            {
                new Table.Column("invoiceDate") { Name = Globalization.Strings.InvoiceDate, Type = typeof(DateTime) },
                new Table.Column("reference") { Name = "#", Type = typeof(int), IsOptional = true },
                new Table.Column("customer") { Name = Globalization.Strings.Customer },
                new Table.Column("description") { Name = Globalization.Strings.Description, IsOptional = true },
                new Table.Column("invoiceTotal") { Name = Globalization.Strings.InvoiceTotal, Type = typeof(decimal), Sum = true },
                new Table.Column("balance") { Name = Globalization.Strings.BalanceDue, Type = typeof(decimal), IsBold = true, Sum = true },
                new Table.Column("status") { Name = Globalization.Strings.ClosedInvoice, Type = typeof(int), IsBold = true },
            };
        }

        /// <summary>
        /// Row model built in GetRows: InvoiceTotal and Currency come from the balancing
        /// transaction, and BalanceDue may later be overwritten by the matched receivable sum.
        /// </summary>
        public sealed class Item
        {
            public Customer Customer;
            public SalesInvoice SalesInvoice;
            public Guid? SalesOrder;
            public decimal InvoiceTotal;
            public decimal BalanceDue;
            public Currency Currency;
        }

        protected override IEnumerable<Table.Row> GetRows()
        {
            var database = ApplicationData.Get(FileID);

            // The balancing transaction supplies the invoice total as its transaction amount and
            // the outstanding figure as its account amount, in the account's currency.
            var items = database.OfType<SalesInvoice>().SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.IsBalancing).Select(x => new Item
            {
                Customer = x.Customer,
                SalesInvoice = x.SalesInvoiceAsTransaction,
                InvoiceTotal = x.TransactionAmount,
                BalanceDue = x.AccountAmount,
                Currency = x.AccountCurrency,
                SalesOrder = x.SalesOrder?.Key
            }).ToArray();

            // Sums AccountAmount per invoice over receivable-account entries after automatic
            // matching. Invoices with no entry here keep the BalanceDue taken from their balancing
            // transaction.
            var balances = new Query.GeneralLedger.GeneralLedger(FileID).AutomaticallyMatchSalesInvoices().Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.SalesInvoice != null).GroupBy(x => x.SalesInvoice).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount));
            foreach (var item in items)
            {
                if (balances.ContainsKey(item.SalesInvoice)) item.BalanceDue = balances[item.SalesInvoice];
            }

            // The order puts negative balances first, then positive, then zero, and within each
            // group the newest issue date first. References are left-padded to ten zeros so
            // numeric references compare by value: "10" becomes "0000000010" and sorts ahead of
            // "9" ("0000000009") in descending order. A null reference is treated as empty.
            items = items.OrderByDescending(x => x.BalanceDue < 0).ThenByDescending(x => x.BalanceDue > 0).ThenByDescending(x => x.SalesInvoice.IssueDate).ThenByDescending(x => (x.SalesInvoice.Reference ?? "").PadLeft(10, '0')).ToArray();

            var rows = new List<Table.Row>();
            foreach (var item in items)
            {
                // These two checks skip consistent invoices: a zero balance that is already
                // closed, and a non-zero balance that is still open. What remains is an open
                // invoice at zero or a closed invoice still owing.
                if (item.BalanceDue == 0 && item.SalesInvoice.ClosedInvoice) continue;
                if (item.BalanceDue != 0 && !item.SalesInvoice.ClosedInvoice) continue;

                rows.Add(new Table.Row
                {
                    Edit = new SalesInvoiceForm { FileID = FileID, Key = item.SalesInvoice.Key },
                    Cells = new Table.Cell[] 
                    {
                        new Table.Cell { Value = item.SalesInvoice.IssueDate },
                        new Table.Cell { Value = item.SalesInvoice.Reference },
                        new Table.Cell { Value = item.Customer?.Name },
                        new Table.Cell { Value = item.SalesInvoice.Description },
                        new Table.Cell { Value = new Table.CurrencyAmount(item.InvoiceTotal, item.Currency, false) },
                        new Table.Cell { Value = new Table.CurrencyAmount(item.BalanceDue, item.Currency, false) },
                        new Table.Cell { Value = item.SalesInvoice.ClosedInvoice ? Globalization.Strings.IsChecked : Globalization.Strings.IsNotChecked, IsFlagged = true },
                    }
                });
            }

            return rows;
        }


        protected override string GetCustomBatchOperationName()
        {
            return Globalization.Strings.BatchOpenOrCloseInvoices;
        }

        /// <summary>
        /// Keys that no longer resolve to a sales invoice are ignored. Each found invoice has its
        /// ClosedInvoice flag inverted, so running the operation twice on the same keys restores
        /// the original state.
        /// </summary>
        protected override void CustomBatchOperation(Guid[] keys)
        {
            var objects = new List<Model.Object>();

            foreach (var key in keys)
            {
                var salesInvoice = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>(key);
                if (salesInvoice != null)
                {
                    salesInvoice.ClosedInvoice = !salesInvoice.ClosedInvoice;
                    objects.Add(salesInvoice);
                }
            }

            ApplicationData.Process(FileID, objects.ToArray(), GetUserName());
        }

    }
}
