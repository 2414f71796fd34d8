using System;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement
{
    /// <summary>Where the cash flow statement puts each account and which ledger lines it counts.</summary>
    static class CashFlowStatementExtensions
    {
        extension(IGeneralLedgerAccount account)
        {
            /// <summary>
            /// Cash at bank is the cash the statement explains (None); the fixed and intangible
            /// assets and investments, with their depreciation, amortization and market value, are
            /// investing; capital accounts and the accounts right under Equity are financing; every
            /// other account, the profit and loss accounts among them, is operating.
            /// </summary>
            public CashFlowStatementCategory CashFlowStatementCategory =>
                account.IsCashAtBank ? CashFlowStatementCategory.None
                : account.IsControlAccountForFixedAssets || account.IsControlAccountForFixedAssetsAccumulatedDepreciation || account.IsControlAccountForIntangibleAssets
                    || account.IsControlAccountForIntangibleAssetsAccumulatedAmortization || account.IsControlAccountForInvestments || account is BalanceSheetInvestmentsMarketValueIncrement
                    ? CashFlowStatementCategory.InvestingActivities
                : account.IsControlAccountForCapitalAccounts || account is BalanceSheetAccount { Group: var group } && group == ChartOfAccountGroups.Equity
                    ? CashFlowStatementCategory.FinancingActivities
                : CashFlowStatementCategory.OperatingActivities;

            /// <summary>The group of the chart of accounts the account sits in, whose accounts the statement shows as one row; null for the top of the chart.</summary>
            public Guid? GetCashFlowStatementGroup() => account switch
            {
                BalanceSheetAccount x => x.Group,
                ProfitAndLossStatementAccount x => x.Group,
                _ => null,
            };
        }

        extension(GeneralLedgerTransaction line)
        {
            /// <summary>
            /// Whether the statement counts the line where its account is (in net profit and the
            /// changes in working capital, or in investing and financing): the lines of documents
            /// that move cash, and those of documents that move none but stay within one section.
            /// A document that moves no cash across sections (depreciation, an asset disposed of)
            /// is left out: the indirect method adds its profit and loss lines back. So is the
            /// foreign exchange gain on cash (a line of no document), which the statement shows
            /// apart. The lines that are not counted add up to nothing, or to that gain, so the
            /// statement's movement is the change in cash.
            /// </summary>
            public bool IsCashFlowStatementIndirectMethodTransaction => Counts(line);

            /// <summary>The same lines, read from the ledger whose invoices are on cash basis: what was received and paid.</summary>
            public bool IsCashFlowStatementDirectMethodTransaction => Counts(line);
        }

        static bool Counts(GeneralLedgerTransaction line)
        {
            if (line.GeneralLedgerAccount.IsCashAtBank)
                return false;
            // The other lines of the document: those against it, and those against them.
            var document = (line.ContraTransactions ?? []).SelectMany(x => (x.ContraTransactions ?? []).Prepend(x)).Append(line).ToArray();
            if (line.BankAccount != null || document.Any(x => x.GeneralLedgerAccount.IsCashAtBank))
                return line.Transaction != null;
            return document.Select(x => x.GeneralLedgerAccount.CashFlowStatementCategory).Distinct().Count() == 1;
        }
    }
}
