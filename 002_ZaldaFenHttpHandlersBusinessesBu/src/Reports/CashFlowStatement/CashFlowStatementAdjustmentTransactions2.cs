/*
 * Lists the profit-and-loss ledger transactions whose account falls in a given cash flow statement
 * group, within an inclusive From–To range, showing base-currency amounts. The three serialized
 * fields carry the query, and GetTransactions supplies the rows to the inherited
 * TransactionViewer.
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
    internal sealed class CashFlowStatementAdjustmentTransactions2 : TransactionViewer
    {
        [ProtoMember(1)]
        public DateTime From;
        [ProtoMember(2)]
        public DateTime To;
        [ProtoMember(3)]
        public Guid CashFlowStatementGroup;

        protected override Boolean ShowBaseAmount()
        {
            return true;
        }

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // Accounts are matched through GetCashFlowStatementGroup rather than by key, and
            // non-P&L accounts are dropped. The operating-activities indirect-method exclusion and
            // the inclusive date check work as in the per-account adjustment listing.
            return
                new GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(From, To)
                .Where(x => x.GeneralLedgerAccount.GetCashFlowStatementGroup() == CashFlowStatementGroup)
                .Where(x => x.GeneralLedgerAccount.IsProfitAndLossAccount)
                .Where(x => x.GeneralLedgerAccount.CashFlowStatementCategory != CashFlowStatementCategory.OperatingActivities || !x.IsCashFlowStatementIndirectMethodTransaction)
                .Where(x => x.Date >= From && x.Date <= To);
        }
    }
}
