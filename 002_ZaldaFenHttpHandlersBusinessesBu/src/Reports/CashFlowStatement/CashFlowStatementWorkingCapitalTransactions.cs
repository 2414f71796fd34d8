/*
 * Gives two drill-down transaction lists for the cash flow statement's working capital. Both add
 * the ledger's generated entries for cost of goods sold, asset disposals, realized investment
 * gains and foreign exchange revaluation over From to To. They then keep only indirect-method
 * transactions dated within that inclusive range. The first list narrows the result to one ledger
 * account. The second narrows it to a cash flow statement group and drops the profit-and-loss
 * accounts in that group.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement
{
    [ProtoContract]
    internal sealed class CashFlowStatementWorkingCapitalTransactions : TransactionViewer
    {
        /// <summary>
        /// These ProtoMember tags identify the fields when the handler is serialized, so each tag
        /// number must stay with its field.
        /// </summary>
        [ProtoMember(1)] public DateTime From;
        [ProtoMember(2)] public DateTime To;
        [ProtoMember(3)] public Guid Account;

        protected override bool ShowBaseAmount() => true;
        protected override bool MultipleByOne() => true;

        /// <summary>
        /// The generating steps run before the filters, so their derived entries appear in the
        /// list. Revaluation uses the same From and To as the date filter.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<GeneralLedgerTransaction> GetTransactions() =>
            new GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(from: From, to: To)
                .Where(x => x.GeneralLedgerAccount.Key == Account)
                .Where(x => x.Date >= From && x.Date <= To)
                .Where(x => x.IsCashFlowStatementIndirectMethodTransaction);
    }

    [ProtoContract]
    internal sealed class CashFlowStatementWorkingCapitalTransactions2 : TransactionViewer
    {
        [ProtoMember(1)] public DateTime From;
        [ProtoMember(2)] public DateTime To;
        [ProtoMember(3)] public Guid CashFlowStatementGroup;

        protected override bool ShowBaseAmount() => true;
        protected override bool MultipleByOne() => true;

        /// <summary>
        /// The group filter can match several accounts at once.
        /// </summary>
        protected override System.Collections.Generic.IEnumerable<GeneralLedgerTransaction> GetTransactions() =>
            new GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(from: From, to: To)
                .Where(x => x.GeneralLedgerAccount.GetCashFlowStatementGroup() == CashFlowStatementGroup)
                .Where(x => !x.GeneralLedgerAccount.IsProfitAndLossAccount)
                .Where(x => x.Date >= From && x.Date <= To)
                .Where(x => x.IsCashFlowStatementIndirectMethodTransaction);
    }
}
