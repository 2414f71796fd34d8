/*
 * Builds a general ledger summary for a date range, giving each chart-of-accounts account an
 * opening balance, debits, credits, net movement and closing balance. GetViewModel loads the
 * ledger once, applies derived postings such as cost of goods sold, asset disposals, realized
 * investment gains and foreign exchange revaluation, drops entries after the end date, then
 * indexes entries by profit and loss account and by balance sheet account. Profit and loss groups
 * come first without balances, then a net profit row, then balance sheet groups with balances.
 * Debit, credit and movement cells link to a transaction drill-down for that account and period.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary
{
    [ProtoContract]
    internal sealed class GeneralLedgerSummaryView : Report2<TwoAccountsWebdotNet.Model.GeneralLedgerSummary>
    {
        public override string Name => Strings.GeneralLedgerSummary;

        /// <summary>
        /// Back navigation returns to the list for this file, and editing reopens the form for the
        /// same Key.
        /// </summary>
        public override BusinessTemplate ParentHandler { get => new GeneralLedgerSummaryList { FileID = FileID }; }

        public override BusinessTemplate EditHandler { get => new GeneralLedgerSummaryForm { FileID = FileID, Key = Key }; }

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.GeneralLedgerSummary report)
        {
            var from = report.FromDate;
            var to = report.ToDate;

            var viewModel = new Report2.ViewModel
            {
                Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), to.ToLocalShortDisplayString())
            };

            // Add columns
            viewModel.Columns.Add(new Report2.Column { Name = Strings.Opening_balance, HideTotals = true, NumberStyle = Report2.NumberStyle.DebitCredit });
            // Only the debit and credit columns are bold and keep totals; the balance and movement
            // columns hide totals and use debit/credit number style.
            viewModel.Columns.Add(new Report2.Column { Name = Strings.Total_debits, IsBold = true });
            viewModel.Columns.Add(new Report2.Column { Name = Strings.Total_credits, IsBold = true });
            viewModel.Columns.Add(new Report2.Column { Name = Strings.Net_movement, HideTotals = true, NumberStyle = Report2.NumberStyle.DebitCredit });
            viewModel.Columns.Add(new Report2.Column { Name = Strings.Closing_balance, HideTotals = true, NumberStyle = Report2.NumberStyle.DebitCredit });

            var chartOfAccounts = new ChartOfAccountsModel(FileID);

            // The derived postings are added before the date filter, and revaluation receives both
            // bounds. Only entries after to are cut, so earlier history stays for opening
            // balances.
            var generalLedger = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(from, to)
                .Where(x => x.Date <= to)
                .ToArray();

            // Only entries with a profit and loss account enter the first lookup, while every
            // entry must have a BalanceSheetAccount because its Key is read without a null check.
            var profitAndLossAccounts = generalLedger.Where(x => x.ProfitAndLossAccount != null).ToLookup(x => x.ProfitAndLossAccount.Key);
            var balanceSheetAccounts = generalLedger.ToLookup(x => x.BalanceSheetAccount.Key);

            foreach (var group in chartOfAccounts.ProfitAndLossStatement)
            {
                // Passing false for balanceSheet leaves opening and closing cells null, so profit
                // and loss rows show only activity from the start date.
                var row = this.getProfitAndLossRow(group, profitAndLossAccounts, from, to, report.AccountCodes, false, report.ExcludeZeroBalances);
                viewModel.Rows.Add(row);
            }

            // Sums period profit and loss entries and negates them, since income is stored
            // negative. Example: income -1000 and expenses +600 sum to -400, giving netProfit 400,
            // shown in the debit column. A sum of +250 gives -250, shown as 250 credit; zero
            // leaves both cells null.
            var netProfit = (generalLedger.Where(x => x.ProfitAndLossAccount != null && x.Date >= from).Sum(x => x.BaseAmount)) * -1;
            viewModel.Rows.Add(new Report2.SimpleRow
            {
                MakeStandOut = true,
                Name = Strings.ProfitLossForThePeriod,
                Cells = new Report2.Cell[]
                {
                    new Report2.Cell { Value = (decimal?)null },
                    new Report2.Cell { Value = netProfit <= 0 ? (decimal?)null : netProfit},
                    new Report2.Cell { Value = netProfit >= 0 ? (decimal?)null : netProfit * -1},
                    new Report2.Cell { Value = (decimal?)null },
                    new Report2.Cell { Value = (decimal?)null },
                }
                .ToList()
            });

            foreach (var group in chartOfAccounts.BalanceSheet)
            {
                // Passing true fills opening and closing balances for balance sheet accounts.
                var row = this.getBalanceSheetRow(group, balanceSheetAccounts, from, to, report.AccountCodes, true, report.ExcludeZeroBalances);
                viewModel.Rows.Add(row);
            }

            viewModel.Rows.Add(new Report2.TotalRow());

            return viewModel;
        }

        /// <summary>
        /// Turns a chart item into a row: an Account becomes a five-cell row, a Group becomes a
        /// GroupRow of recursively built children with null results skipped, and any other item
        /// type throws. An account key missing from the lookup yields an empty sequence, so its
        /// sums are 0.
        /// </summary>
        private Report2.BaseRow getProfitAndLossRow(ChartOfAccountsModel.Item item, ILookup<Guid, GeneralLedgerTransaction> generalLedger, DateTime from, DateTime to, bool showAccountCodes, bool balanceSheet, bool excludeZeroBalances)
        {
            if (item is ChartOfAccountsModel.Account account)
            {
                // Inactive accounts, or all accounts when excludeZeroBalances is set, are flagged
                // to be omitted if zero.
                var simpleRow = new Report2.SimpleRow
                {
                    Name = showAccountCodes ? account.NameWithCode : account.Name,
                    ExcludeIfZero = account.Inactive || excludeZeroBalances,
                };
                decimal? openingBalance = null;
                if (balanceSheet)
                {
                    // Opening balance is the signed sum of all entries dated before from.
                    openingBalance = generalLedger[account.Key].Where(x => x.Date < from).Sum(x => x.BaseAmount);
                }

                // Debits are positive amounts from from onward, and credits are negative amounts
                // made positive; the end bound was applied when the ledger was loaded. Example:
                // +500, -200, +100 give debits 600, credits 200, total 400.
                var totalDebits = generalLedger[account.Key].Where(x => x.Date >= from && x.BaseAmount > 0).Sum(x => x.BaseAmount);
                var totalCredits = generalLedger[account.Key].Where(x => x.Date >= from && x.BaseAmount < 0).Sum(x => x.BaseAmount) * -1;
                var total = totalDebits - totalCredits;

                decimal? closingBalance = null;

                if (balanceSheet)
                {
                    // Closing balance is opening plus net movement, e.g. 1000 + 400 = 1400; it
                    // stays null when balanceSheet is false.
                    closingBalance = openingBalance + total;
                }

                simpleRow.Cells.Add(new Report2.Cell { Value = openingBalance });
                // Each activity cell carries a drill-down handler for this account and period; the
                // debit cell sets only Debits.
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = totalDebits,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        ProfitAndLossAccount = account.Key,
                        Debits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = totalCredits,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        ProfitAndLossAccount = account.Key,
                        Credits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                // The movement cell sets both Debits and Credits so the drill-down shows every
                // entry behind the net figure.
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = total,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        ProfitAndLossAccount = account.Key,
                        Debits = true,
                        Credits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                simpleRow.Cells.Add(new Report2.Cell { Value = closingBalance });

                // A Suspense account row is dropped when every cell is zero or null, since
                // GetValueOrDefault treats null as 0; the group loop then skips it.
                if (account.Key == AccountKeys.Suspense)
                {
                    if (simpleRow.Cells.All(x => x.Value.GetValueOrDefault() == 0))
                    {
                        return null;
                    }
                }

                return simpleRow;
            }

            if (item is ChartOfAccountsModel.Group group)
            {
                // Group rows hide their own totals and only hold child rows.
                var groupRow = new Report2.GroupRow
                {
                    Name = group.Name,
                    HideGroupTotals = true
                };

                foreach (var subItem in group.Items)
                {
                    var subRow = this.getProfitAndLossRow(subItem, generalLedger, from, to, showAccountCodes, balanceSheet, excludeZeroBalances);
                    if (subRow != null)
                    {
                        groupRow.Rows.Add(subRow);
                    }
                }

                return groupRow;
            }

            // Reached only for an item that is neither Account nor Group.
            throw new Exception();
        }

        /// <summary>
        /// Builds rows exactly as getProfitAndLossRow does, except that drill-down handlers select
        /// the account through BalanceSheetAccount and recursion stays in this method.
        /// </summary>
        private Report2.BaseRow getBalanceSheetRow(ChartOfAccountsModel.Item item, ILookup<Guid, GeneralLedgerTransaction> generalLedger, DateTime from, DateTime to, bool showAccountCodes, bool balanceSheet, bool excludeZeroBalances)
        {
            if (item is ChartOfAccountsModel.Account account)
            {
                var simpleRow = new Report2.SimpleRow
                {
                    Name = showAccountCodes ? account.NameWithCode : account.Name,
                    ExcludeIfZero = account.Inactive || excludeZeroBalances,
                };
                decimal? openingBalance = null;
                if (balanceSheet)
                {
                    // Example: entries of +1000 and -300 before from give an opening balance of
                    // 700.
                    openingBalance = generalLedger[account.Key].Where(x => x.Date < from).Sum(x => x.BaseAmount);
                }

                var totalDebits = generalLedger[account.Key].Where(x => x.Date >= from && x.BaseAmount > 0).Sum(x => x.BaseAmount);
                var totalCredits = generalLedger[account.Key].Where(x => x.Date >= from && x.BaseAmount < 0).Sum(x => x.BaseAmount) * -1;
                var total = totalDebits - totalCredits;

                decimal? closingBalance = null;

                if (balanceSheet)
                {
                    closingBalance = openingBalance + total;
                }

                simpleRow.Cells.Add(new Report2.Cell { Value = openingBalance });
                // Drill-down cells here identify the account by BalanceSheetAccount rather than
                // ProfitAndLossAccount.
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = totalDebits,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        BalanceSheetAccount = account.Key,
                        Debits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = totalCredits,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        BalanceSheetAccount = account.Key,
                        Credits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                simpleRow.Cells.Add(new Report2.Cell
                {
                    Value = total,
                    HttpHandler = new GeneralLedgerSummaryTransactions()
                    {
                        BalanceSheetAccount = account.Key,
                        Debits = true,
                        Credits = true,
                        FileID = FileID,
                        From = from,
                        To = to,
                    }
                });
                simpleRow.Cells.Add(new Report2.Cell { Value = closingBalance });

                // Same Suspense rule: an all-zero row returns null and the parent group skips it.
                if (account.Key == AccountKeys.Suspense)
                {
                    if (simpleRow.Cells.All(x => x.Value.GetValueOrDefault() == 0))
                    {
                        return null;
                    }
                }

                return simpleRow;
            }

            if (item is ChartOfAccountsModel.Group group)
            {
                var groupRow = new Report2.GroupRow
                {
                    Name = group.Name,
                    HideGroupTotals = true
                };

                foreach (var subItem in group.Items)
                {
                    // Children are built with the same lookup and flags, so nested accounts use
                    // the balance sheet index too.
                    var subRow = this.getBalanceSheetRow(subItem, generalLedger, from, to, showAccountCodes, balanceSheet, excludeZeroBalances);
                    if (subRow != null)
                    {
                        groupRow.Rows.Add(subRow);
                    }
                }

                return groupRow;
            }

            throw new Exception();
        }
    }
}
