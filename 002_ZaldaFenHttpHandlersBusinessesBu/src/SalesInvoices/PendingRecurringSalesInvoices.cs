/*
 * Supplies the display columns for a list of pending recurring sales invoices. Each method
 * receives the same rows array and returns an array whose positions match it.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices
{
    [ProtoContract]
    [Guid("f4c961c7-1c65-49a2-951a-53355306dc28")]
    sealed class PendingRecurringSalesInvoices : NakedObjectsOfPendingRecurringTransactions<RecurringSalesInvoice>
    {
        [Default, MinWidth, Center, WhitespaceNoWrap]
        [Guid("83425de2-d4d2-4f55-a594-d1ef5a1a5f86")]
        public DateTime?[] GetNextIssueDate(RecurringSalesInvoice[] rows)
        {
            return rows.Select(x => x.NextIssueDate).ToArray();
        }
                        
        [Default]
        [Guid("5774311e-8c48-4ca5-b338-fe0144d9e15b")]
        public string[] GetCustomer(RecurringSalesInvoice[] rows)
        {
            var database = ApplicationData.Get(FileID);
            // Gives null for a row whose customer key does not resolve.
            return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.GetCodeAndName()).ToArray();
        }

        [Default]
        [Guid("4114f9ff-e034-46ea-9e7b-871bc0c7a971")]
        public string[] GetDescription(RecurringSalesInvoice[] rows)
        {
            return rows.Select(x => x.Description).ToArray();
        }


        [Default, Bold, Right, Sum]
        [Guid("f495b160-ca91-4e95-bbbb-eba06d7679d7")]
        public Tuple<decimal, Currency>[] GetAmount(RecurringSalesInvoice[] rows)
        {
            var database = ApplicationData.Get(FileID);
            var result = new List<Tuple<decimal, Currency>>();
            foreach (var row in rows)
            {
                // The amount is worked out by copying the recurring template into a temporary
                // SalesInvoice and asking it for its ledger transactions. The balancing one
                // supplies the amount with currency, or null if there is none.
                var s = new SalesInvoice();
                Copy(row, s);
                result.Add(s.GetGeneralLedgerTransactions(database).SingleOrDefault(x => x.IsBalancing)?.GetTransactionAmountWithCurrency());
            }
            return result.ToArray();
        }
    }
}
