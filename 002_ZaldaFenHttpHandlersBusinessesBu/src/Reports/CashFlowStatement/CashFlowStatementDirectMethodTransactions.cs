/*
 * Lists the receipts and payments posted to one account under the cash flow statement's direct
 * method, for an inclusive date range. Invoices are matched to payments and converted to cash
 * basis before the ledger is filtered.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement
{
    [ProtoContract]
    internal sealed class CashFlowStatementDirectMethodTransactions : TransactionViewer
    {
        [ProtoMember(1)]
        public DateTime From;
        [ProtoMember(2)]
        public DateTime To;
        [ProtoMember(3)]
        public Guid Account;

        protected override Boolean ShowBaseAmount()
        {
            return true;
        }

        protected override Boolean MultipleByOne()
        {
            return true;
        }

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // The cash-basis conversion starts one day before From, so From = 1 March starts it on
            // the last day of February. The date filter below still keeps only From..To, and lines
            // whose base amount is zero are dropped.
            return
                new GeneralLedger(FileID)
                .AutomaticallyMatchSalesInvoices(null)
                .AutomaticallyMatchPurchaseInvoices(null)
                .ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To)
                .ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To)
                .Where(x => x.GeneralLedgerAccount.Key == Account)
                .Where(x => x.IsCashFlowStatementDirectMethodTransaction)
                .Where(x => x.Date >= From && x.Date <= To)
                .Where(x => x.BaseAmount != 0);
        }
    }
}
