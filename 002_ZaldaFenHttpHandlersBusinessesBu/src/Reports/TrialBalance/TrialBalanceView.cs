/*
 * Builds the trial balance report view: one debit/credit column pair per period, then profit and
 * loss rows, a net profit or loss row, balance sheet rows and a closing total row. GetViewModel
 * prepares the general ledger once: cost of goods sold, asset disposals and realized investment
 * gains, plus invoice matching and cash-basis conversion when the report uses cash basis. It then
 * sums each period's balances per account key into dictionaries. Two recursive row builders walk
 * the chart of accounts tree, read those dictionaries and give each amount a drill-down handler
 * that lists the underlying transactions.
 */
using ProtoBuf;
using Sentry;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    /// <summary>
    /// A report over one stored TrialBalance record, linked to the list and the edit form for the
    /// same file and key.
    /// </summary>
    [ProtoContract]
    internal sealed class TrialBalanceView : Report2<TwoAccountsWebdotNet.Model.TrialBalance>
    {
        public override string Name
        {
            get
            {
                return Strings.TrialBalance;
            }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new TrialBalanceList() { FileID = FileID };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                return new TrialBalanceForm() { FileID = FileID, Key = Key };
            }
        }

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.TrialBalance report)
        {
            var vm = new Report2.ViewModel();

            if (!string.IsNullOrWhiteSpace(report.Title))
            {
                vm.Title = report.Title;
            }
            // The "as at" date is the first period's end date, so at least one period must exist
            // or Periods[0] throws.
            vm.Subtitle = string.Format(Strings.As_at_XXX, report.Periods[0].ToDate.ToLocalShortDisplayString());
            // The basis subtitle appears only when the file has any sales or purchase invoice, and
            // any basis other than CashBasis is labelled accrual.
            if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
            {
                vm.Subtitle2 = Strings.AccrualBasis;
                if (report.AccountingMethod == AccountingBasis.CashBasis)
                {
                    vm.Subtitle2 = Strings.CashBasis;
                }
            }
            for (var i = 0; i < report.Periods.Length; i++)
            {
                var c = new Report2.GroupColumn { Name = report.Periods[i].ToDate.ToLocalShortDisplayString() };
                // A custom ColumnName replaces the default heading, which is the period's end
                // date.
                if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
                {
                    c.Name = report.Periods[i].ColumnName;
                }
                // Only the first period's debit and credit columns are bold.
                c.Columns.Add(new Report2.Column { Name = Strings.Debit, IsBold = i == 0 });
                c.Columns.Add(new Report2.Column { Name = Strings.Credit, IsBold = i == 0 });
                vm.Columns.Add(c);
            }

            var dates = new List<DateTime>();

            // Collects the day before each period's start and each period's end for the cash-basis
            // conversion below. A FromDate of DateTime.MinValue is skipped because AddDays(-1) on
            // it would throw. Example: a period from day D to day E adds D-1 and E.
            dates.AddRange(report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Select(x => x.AddDays(-1)));
            dates.AddRange(report.Periods.Select(x => x.ToDate));
            // Distinct removes a date shared by one period's end and the next period's eve.
            dates = dates.Distinct().ToList();

            var chartOfAccountsModel = new ChartOfAccountsModel(FileID);

            // These adjustments run once before any balance is taken, so every period reads the
            // same adjusted ledger.
            var generalLedger = new GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains();

            // For cash basis, invoices are first matched automatically and then converted at the
            // collected dates.
            if (report.AccountingMethod == AccountingBasis.CashBasis)
            {
                generalLedger = generalLedger
                    .AutomaticallyMatchSalesInvoices(null)
                    .AutomaticallyMatchPurchaseInvoices(null)
                    .ConvertSalesInvoicesToCashBasis2(dates.ToArray())
                    .ConvertPurchaseInvoicesToCashBasis2(dates.ToArray());
            }

            // bottomLines holds each period's net profit (positive) or loss (negative). The two
            // dictionary arrays hold each period's balances keyed by account Key.
            var bottomLines = new decimal[report.Periods.Length];

            var balanceSheetBalances = new Dictionary<Guid, decimal>[report.Periods.Length];
            var profitAndLossBalances = new Dictionary<Guid, decimal>[report.Periods.Length];

            for (var i = 0; i < report.Periods.Length; i++)
            {
                var period = report.Periods[i];

                // Foreign exchange revaluation uses each period's own range, and nothing dated
                // after the period end is counted.
                var accountTransactions = generalLedger
                    .RevaluateForeignExchangeAccounts(period.FromDate, period.ToDate)
                    .Where(x => x.Date <= period.ToDate);

                if (period.Division != null)
                {
                    // Transactions with no division, or another division, are dropped.
                    accountTransactions = accountTransactions.Where(x => x.Division?.Key == period.Division);
                }

                // Balance sheet balances are cumulative up to the period end, since no FromDate
                // filter applies here.
                balanceSheetBalances[i] = accountTransactions
                    .GroupBy(x => x.BalanceSheetAccount.Key)
                    .ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));

                // Profit and loss balances cover only the period itself and skip transactions with
                // no profit and loss account.
                profitAndLossBalances[i] = accountTransactions
                    .Where(x => x.Date >= period.FromDate && x.ProfitAndLossAccount != null)
                    .GroupBy(x => x.ProfitAndLossAccount.Key)
                    .ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));

                // Negating the sum turns credit-negative income into a positive profit. Example:
                // income -1000 and expenses 600 sum to -400, giving a profit of 400.
                bottomLines[i] = profitAndLossBalances[i].Sum(x => x.Value) * -1m;

                // If the balance sheet balances do not net to zero, the difference is posted with
                // the opposite sign to the interdivisional loan account so the column sums to
                // zero. Example: a net of 250 adds -250 for that account.
                var debit = balanceSheetBalances[i].Sum(x => x.Value);
                if (debit != 0m)
                {
                    balanceSheetBalances[i].Add(TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan)), debit * -1m);
                }
            }

            foreach (var item in chartOfAccountsModel.ProfitAndLossStatement)
            {
                // Profit and loss rows pass includeFromDate true, so their drill-downs start at
                // the period start.
                var row = this.getProfitAndLossRow(item, report.Periods, profitAndLossBalances, report.AccountingMethod, report.AccountCodes, true, report.ExcludeZeroBalances);
                vm.Rows.Add(row);
            }

            var simpleRow = new Report2.SimpleRow { Name = Strings.Net_profit_loss, MakeStandOut = true };
            for (var i = 0; i < report.Periods.Length; i++)
            {
                // A profit goes in the debit cell and a loss, made positive, in the credit cell,
                // while zero leaves both empty. Example: 400 fills debit with 400, and -150 fills
                // credit with 150.
                simpleRow.Cells.Add(new Report2.Cell { Value = bottomLines[i] > 0m ? (decimal?)bottomLines[i] : null });
                simpleRow.Cells.Add(new Report2.Cell { Value = bottomLines[i] < 0m ? bottomLines[i] * -1m : null });
            }
            vm.Rows.Add(simpleRow);

            foreach (var item in chartOfAccountsModel.BalanceSheet)
            {
                // Balance sheet rows pass includeFromDate false, so their drill-downs run from the
                // beginning, matching the cumulative balances.
                var row = this.getBalanceSheetRow(item, report.Periods, balanceSheetBalances, report.AccountingMethod, report.AccountCodes, false, report.ExcludeZeroBalances);
                vm.Rows.Add(row);
            }

            vm.Rows.Add(new Report2.TotalRow());

            return vm;
        }

        /// <summary>
        /// Turns one chart item into a row. An account becomes debit and credit cells for each
        /// period, a group recurses into its items, and any other item type throws. Returns null
        /// for an all-zero Suspense account so the calling group leaves it out.
        /// </summary>
        private Report2.BaseRow getProfitAndLossRow(ChartOfAccountsModel.Item item, TwoAccountsWebdotNet.Model.TrialBalance.Period[] periods, Dictionary<Guid, decimal>[] baseBalances, AccountingBasis accountingBasis, bool showAccountCodes, bool includeFromDate, bool excludeZeroBalances)
        {
            if (item is ChartOfAccountsModel.Account)
            {
                var a = (ChartOfAccountsModel.Account)item;
                // Inactive accounts are always marked to be left out when zero, whatever
                // excludeZeroBalances says.
                var simpleRow = new Report2.SimpleRow { Name = showAccountCodes ? a.NameWithCode : a.Name, ExcludeIfZero = a.Inactive || excludeZeroBalances };

                for (var i = 0; i < periods.Length; i++)
                {
                    // An account missing from the dictionary reads as 0, leaving both of its cells
                    // empty.
                    baseBalances[i].TryGetValue(a.Key, out decimal baseBalance);

                    // A positive balance fills the debit cell and a negative one, made positive,
                    // fills the credit cell. Each cell links to the transactions for this account,
                    // period, division and basis.
                    simpleRow.Cells.Add(new Report2.Cell
                    {
                        Value = baseBalance > 0m ? (decimal?)baseBalance : null,
                        HttpHandler = new TrialBalanceTransactions
                        {
                            FileID = FileID,

                            CashBasis = accountingBasis == AccountingBasis.CashBasis,

                            ProfitAndLossAccount = item.Key,

                            From = includeFromDate ? (DateTime?)periods[i].FromDate : null,

                            To = periods[i].ToDate,

                            Division = periods[i].Division
                        }
                    });
                    simpleRow.Cells.Add(new Report2.Cell
                    {
                        Value = baseBalance < 0m ? baseBalance * -1m : null,
                        HttpHandler = new TrialBalanceTransactions
                        {
                            FileID = FileID,

                            CashBasis = accountingBasis == AccountingBasis.CashBasis,

                            ProfitAndLossAccount = item.Key,

                            From = includeFromDate ? (DateTime?)periods[i].FromDate : null,

                            To = periods[i].ToDate,

                            Division = periods[i].Division
                        }
                    });
                }

                // Empty cells count as zero, so a Suspense account with no balance in any period
                // is dropped.
                if(a.Key == AccountKeys.Suspense && simpleRow.Cells.All(x => x.Value.GetValueOrDefault() == 0m))
                {
                    return null;
                }

                return simpleRow;
            }
            else if (item is ChartOfAccountsModel.Group)
            {
                var g = (ChartOfAccountsModel.Group)item;
                // Group totals are hidden, so a group shows only its accounts' amounts.
                var row = new Report2.GroupRow { Name = g.Name, HideGroupTotals = true };
                foreach (var i in g.Items)
                {
                    var subRow = this.getProfitAndLossRow(i, periods, baseBalances, accountingBasis, showAccountCodes, includeFromDate, excludeZeroBalances);
                    // Null rows, which are all-zero Suspense accounts, are left out of the group.
                    if(subRow != null)
                    {
                        row.Rows.Add(subRow);
                    }
                }
                return row;
            }
            throw new Exception();
        }

        /// <summary>
        /// Mirrors getProfitAndLossRow, but its drill-down filters on BalanceSheetAccount and reads
        /// the cumulative balance sheet balances.
        /// </summary>
        private Report2.BaseRow getBalanceSheetRow(ChartOfAccountsModel.Item item, TwoAccountsWebdotNet.Model.TrialBalance.Period[] periods, Dictionary<Guid, decimal>[] baseBalances, AccountingBasis accountingBasis, bool showAccountCodes, bool includeFromDate, bool excludeZeroBalances)
        {
            if (item is ChartOfAccountsModel.Account)
            {
                var a = (ChartOfAccountsModel.Account)item;
                var simpleRow = new Report2.SimpleRow { Name = showAccountCodes ? a.NameWithCode : a.Name, ExcludeIfZero = a.Inactive || excludeZeroBalances };

                for (var i = 0; i < periods.Length; i++)
                {
                    // A missing account reads as 0, so neither cell gets a value.
                    baseBalances[i].TryGetValue(a.Key, out decimal baseBalance);

                    simpleRow.Cells.Add(new Report2.Cell
                    {
                        Value = baseBalance > 0m ? (decimal?)baseBalance : null,
                        HttpHandler = new TrialBalanceTransactions
                        {
                            FileID = FileID,

                            CashBasis = accountingBasis == AccountingBasis.CashBasis,

                            BalanceSheetAccount = item.Key,

                            From = includeFromDate ? (DateTime?)periods[i].FromDate : null,

                            To = periods[i].ToDate,

                            Division = periods[i].Division
                        }
                    });
                    simpleRow.Cells.Add(new Report2.Cell
                    {
                        Value = baseBalance < 0m ? baseBalance * -1m : null,
                        HttpHandler = new TrialBalanceTransactions
                        {
                            FileID = FileID,

                            CashBasis = accountingBasis == AccountingBasis.CashBasis,

                            BalanceSheetAccount = item.Key,

                            From = includeFromDate ? (DateTime?)periods[i].FromDate : null,

                            To = periods[i].ToDate,

                            Division = periods[i].Division
                        }
                    });
                }

                // A Suspense account that is empty in every period is dropped, as on the profit
                // and loss side.
                if (a.Key == AccountKeys.Suspense && simpleRow.Cells.All(x => x.Value.GetValueOrDefault() == 0m))
                {
                    return null;
                }

                return simpleRow;
            }
            else if (item is ChartOfAccountsModel.Group)
            {
                var g = (ChartOfAccountsModel.Group)item;
                var row = new Report2.GroupRow { Name = g.Name, HideGroupTotals = true };
                foreach (var i in g.Items)
                {
                    var subRow = this.getBalanceSheetRow(i, periods, baseBalances, accountingBasis, showAccountCodes, includeFromDate, excludeZeroBalances);
                    // Dropped Suspense rows are skipped here, so the group keeps only real rows.
                    if (subRow != null)
                    {
                        row.Rows.Add(subRow);
                    }
                }
                return row;
            }
            // Only Account and Group items are handled, and anything else throws.
            throw new Exception();
        }
    }
}
