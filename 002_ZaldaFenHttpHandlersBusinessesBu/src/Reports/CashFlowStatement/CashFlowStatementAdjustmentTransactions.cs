/*
 * Lists the general ledger transactions behind a cash flow statement adjustment for one account
 * within an inclusive From–To range, showing base-currency amounts. The three serialized fields
 * carry the query, and GetTransactions supplies the rows to the inherited TransactionViewer.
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
    internal sealed class CashFlowStatementAdjustmentTransactions : TransactionViewer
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

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // Postings for cost of goods sold, asset disposals, realized investment gains and
            // foreign exchange revaluation are generated first so they can match the filters. For
            // an operating-activities account, only transactions not flagged for the indirect
            // method are kept; accounts in other categories keep everything.
            return
                new GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(From, To)
                .Where(x => x.GeneralLedgerAccount.Key == Account)
                .Where(x => x.GeneralLedgerAccount.CashFlowStatementCategory != CashFlowStatementCategory.OperatingActivities || !x.IsCashFlowStatementIndirectMethodTransaction)
                .Where(x => x.Date >= From && x.Date <= To);
        }
    }
}
