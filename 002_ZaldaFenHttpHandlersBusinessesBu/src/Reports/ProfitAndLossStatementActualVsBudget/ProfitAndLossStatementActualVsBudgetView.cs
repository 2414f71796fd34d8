/*
 * Builds the view model for a profit and loss report that sets each account's actual amount for a
 * date range beside its budget. GetViewModel sets the titles and four columns. It then runs the
 * general ledger through a chain of adjustments, adding invoice matching and conversion on cash
 * basis. Next it sums each profit and loss account's base amounts within the range and the
 * optional division. Finally it walks the chart of accounts' profit and loss items in order.
 * getRow turns each account into a row of actual, budget, percentage and remaining, and recurses
 * through groups. Subtotal items become total rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatementActualVsBudget
{
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementActualVsBudgetView : Report2<TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget>
    {
        public override string Name => Strings.ProfitAndLossStatementActualVsBudget;

        public override BusinessTemplate EditHandler => new ProfitAndLossStatementActualVsBudgetForm() { FileID = FileID, Key = Key };

        public override BusinessTemplate ParentHandler => new ProfitAndLossStatementActualVsBudgetList() { FileID = FileID };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget report)
        {
            var viewModel = new ViewModel()
            {
                WholeNumbers = report.RoundDecimals
            };

            if (!string.IsNullOrWhiteSpace(report.Title))
                viewModel.Title = report.Title;

            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            // A division key that matches no division leaves Subtitle2 unset, though the balances
            // below are still filtered by that key.
            if (report.Division is Guid divisionKey)
            {
                var division = ApplicationData.Get(FileID).SingleOrDefault<Division>(divisionKey);
                if (division is not null)
                    viewModel.Subtitle2 = division.Name;
            }

            // getRow adds its cells in this same order: actual, budget, percentage, remaining.
            viewModel.Columns.Add(new Column() { Name = Strings.Actual, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });
            viewModel.Columns.Add(new Column() { Name = Strings.Budget, NumberStyle = NumberStyle.CurrencyParentheses });

            viewModel.Columns.Add(new Column() { Name = Strings.Percentage, NumberStyle = NumberStyle.Percentage, HideTotals = true });
            viewModel.Columns.Add(new Column() { Name = Strings.Remaining, NumberStyle = NumberStyle.CurrencyParentheses, HideTotals = true });

            var chartOfAccounts = new ChartOfAccountsModel(FileID);

            var statement = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
                .CalculateInventoryCostOfGoodsSold()
                .DisposeFixedAssets()
                .DisposeIntangibleAssets()
                .CalculateRealizedInvestmentGains()
                .RevaluateForeignExchangeAccounts(report.FromDate, report.ToDate);

            // The invoice matching calls run before the cash basis conversion. The conversion
            // range starts one day before FromDate, so a report starting on day D converts from D
            // minus one day.
            if (report.AccountingMethod is TwoAccountsWebdotNet.Model.Enums.AccountingBasis.CashBasis)
            {
                statement = statement
                    .AutomaticallyMatchSalesInvoices()
                    .AutomaticallyMatchPurchaseInvoices()
                    .ConvertSalesInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate)
                    .ConvertPurchaseInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate);
            }

            Dictionary<Guid, decimal>? balances = null;

            // Balances are summed per profit and loss account key from base amounts dated within
            // the inclusive range. Entries with no profit and loss account are dropped.
            if (report.Division is null)
            {
                balances = statement
                    .Where(x => x.ProfitAndLossAccount != null && x.Date >= report.FromDate && x.Date <= report.ToDate)
                    .GroupBy(x => x.ProfitAndLossAccount!.Key)
                    .ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
            }

            else
            {
                // With a division set, entries that have no division never match, because their
                // null key differs from the report's division.
                balances = statement
                    .Where(x => x.ProfitAndLossAccount != null && x.Date >= report.FromDate && x.Date <= report.ToDate && x.Division?.Key == report.Division)
                    .GroupBy(x => x.ProfitAndLossAccount!.Key)
                    .ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
            }

            // Items are visited in chart order, so accounts, groups and total rows appear in the
            // order the chart of accounts lists them.
            var items = chartOfAccounts.ProfitAndLossStatement;
            foreach (var item in items)
            {
                if (item.IsSubtotal)
                {
                    // A subtotal item adds a TotalRow carrying only its name; no amount is set
                    // here.
                    viewModel.Rows.Add(new TotalRow() { Name = item.Name });
                }

                else
                {
                    var row = getRow(item, report, balances, report.ExcludeZeroBalances);
                    viewModel.Rows.Add(row);
                }
            }

            // The statement ends in the net profit, the total of the rows above, when the chart of
            // accounts gives it no subtotal to end in.
            if (viewModel.Rows.LastOrDefault() is not TotalRow)
                viewModel.Rows.Add(new TotalRow { Name = Strings.Net_profit_loss });

            viewModel.Footer = report.Footer;

            return viewModel;
        }

        /// <summary>
        /// Returns a SimpleRow for an account and a GroupRow for a group, recursing into the
        /// group's items. Any other item type throws.
        /// </summary>
        private BaseRow getRow(ChartOfAccountsModel.Item item, TwoAccountsWebdotNet.Model.ProfitAndLossStatementActualVsBudget report, Dictionary<Guid, decimal>? baseBalances, bool excludeZeroBalances)
        {
            if (item is ChartOfAccountsModel.Account account)
            {
                // The row is marked to drop when zero if the account is inactive or the report
                // excludes zero balances.
                var row = new SimpleRow() { Name = account.NameWithCode, ExcludeIfZero = account.Inactive || excludeZeroBalances };

                // An account with no entries in range is absent from the dictionary, so balance
                // stays zero. The sum is negated, so summed base amounts of -500 show as an actual
                // of 500.
                baseBalances.TryGetValue(account.Key, out decimal balance);
                balance *= -1;

                // The budget is the sum of every report line for this account; an account with no
                // lines gets zero.
                var budget = report.Lines.Where(x => x.Account == account.Key).Sum(x => x.Amount);

                decimal percentage = default;

                // The percentage is actual over budget, rounded to a whole number with midpoints
                // away from zero. It stays 0 when the budget is zero or when actual and budget
                // have opposite signs. Example: actual 750 and budget 1000 give 750 / 10 = 75.
                // Actual -750 and budget -1000 give 75 times -1, so -75.
                if (budget != decimal.Zero)
                {
                    if (balance >= decimal.Zero && budget >= decimal.Zero)
                        percentage = balance == decimal.Zero ? decimal.Zero : (Math.Round((balance / (budget / 100)), 0, MidpointRounding.AwayFromZero));

                    if (balance <= decimal.Zero && budget <= decimal.Zero)
                        percentage = balance == decimal.Zero ? decimal.Zero : (Math.Round((balance / (budget / 100)), 0, MidpointRounding.AwayFromZero) * -1);
                }

                // The actual cell links to its transactions, using the same account, range,
                // division and basis as this calculation.
                row.Cells.Add(new Cell()
                {
                    Value = balance,
                    HttpHandler = new ProfitAndLossStatementActualVsBudgetTransactions()
                    {
                        FileID = FileID,
                        ProfitAndLossAccount = item.Key,
                        From = report.FromDate,
                        To = report.ToDate,
                        Division = report.Division,
                        CashBasis = report.AccountingMethod is TwoAccountsWebdotNet.Model.Enums.AccountingBasis.CashBasis
                    }
                });
                row.Cells.Add(new Cell() { Value = budget });
                row.Cells.Add(new Cell() { Value = percentage });
                // Remaining is budget minus actual: budget 1000 and actual 750 leave 250, and an
                // overspend gives a negative figure.
                row.Cells.Add(new Cell() { Value = budget - balance });
                return row;
            }

            else if (item is ChartOfAccountsModel.Group group)
            {
                var row = new GroupRow() { Name = group.Name, IsLess = group.IsExpenseGroup };

                // Child rows get the same report, balances and exclusion flag, so nested groups
                // recurse to any depth.
                foreach (var item2 in group.Items)
                    row.Rows.Add(getRow(item2, report, baseBalances, excludeZeroBalances));

                return row;
            }

            else
            {
                // An item that is neither an account nor a group throws a plain Exception.
                throw new Exception();
            }
        }
    }
}
