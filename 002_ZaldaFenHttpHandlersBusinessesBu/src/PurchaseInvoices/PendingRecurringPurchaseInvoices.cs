/*
 * Supplies the columns of a table of pending recurring purchase invoices. Each Get method receives
 * the same rows array and returns a parallel array of equal length and order, one value per row.
 * GetSupplier looks up each supplier's code and name. GetAmount copies each recurring row into a
 * temporary PurchaseInvoice so that the usual ledger logic can compute the amount shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    [ProtoContract]
    [Guid("2f5731ee-43bc-4d98-973e-332fbace5ae6")]
    internal sealed class PendingRecurringPurchaseInvoices : NakedObjectsOfPendingRecurringTransactions<RecurringPurchaseInvoice>
    {
        [Default]
        [Guid("2d15b2ed-27f5-4e9c-b484-53c93bd4c73d")]
        [MinWidth]
        [WhitespaceNoWrap]
        [Center]
        public System.DateTime?[] GetNextIssueDate(RecurringPurchaseInvoice[] rows)
        {
            return rows.Select(x => x.NextIssueDate).ToArray();
        }

        [Default]
        [Guid("3006491d-95df-47d0-8e88-4ccf7d748e8a")]
        public string[] GetSupplier(RecurringPurchaseInvoice[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // A missing supplier yields a null entry rather than being dropped, which keeps the
            // array aligned with rows.
            return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.GetCodeAndName()).ToArray();
        }

        [Default]
        [Guid("7d10204f-4e15-45d8-8a47-960f6962e9a1")]
        public string[] GetDescription(RecurringPurchaseInvoice[] rows)
        {
            return rows.Select(x => x.Description).ToArray();
        }

        [Default]
        [Right]
        [Bold]
        [Sum]
        [Guid("a4b6cb57-1c72-46f9-9f26-9d409e10d94f")]
        public Tuple<decimal, Currency>[] GetAmount(RecurringPurchaseInvoice[] rows)
        {
            var database = ApplicationData.Get(FileID);
            var result = new List<Tuple<decimal, Currency>>();
            foreach (var row in rows)
            {
                // The temporary invoice is only used to compute ledger transactions and is not
                // passed to any save call here.
                var transaction = new PurchaseInvoice();
                Copy(row, transaction);
                // A row with no balancing transaction gives a null entry in the result.
                result.Add(transaction.GetGeneralLedgerTransactions(database).SingleOrDefault(x => x.IsBalancing)?.GetReversedTransactionAmountWithCurrency());
            }
            return result.ToArray();
        }
    }
}
