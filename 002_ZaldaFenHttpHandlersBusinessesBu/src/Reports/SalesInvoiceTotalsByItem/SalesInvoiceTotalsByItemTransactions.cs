/*
 * Provides a serializable drill-down listing general ledger lines for one item within a date
 * range. From, To and Item are the serialized state supplied by whoever builds the viewer, and
 * GetTransactions filters the file's ledger to sales invoice and credit note lines that match
 * them.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByItem
{
    [ProtoContract]
    internal sealed class SalesInvoiceTotalsByItemTransactions : TransactionViewer
    {
        [ProtoMember(1)]
        public DateTime From;

        [ProtoMember(2)]
        public DateTime To;

        [ProtoMember(3)]
        public Guid Item;

        protected override bool MultipleByOne()
        {
            return true;
        }

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            var g = new GeneralLedger(FileID);

            // Both date bounds are inclusive. Lines with a zero AccountAmount are dropped, so
            // offsetting or empty lines do not clutter the list.
            return g.Where(x => 
                (x.Transaction is SalesInvoice || x.Transaction is CreditNote) &&
                x.Item?.Key == Item &&
                x.Date >= From &&
                x.Date <= To &&
                x.AccountAmount != 0.0m);
        }
    }
}
