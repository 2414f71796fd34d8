/*
 * Turns a saved profit and loss statement report into a view model. Subtitles come from the
 * overall period range and, when the file has invoices, from the accounting basis. Each period
 * becomes one column. A single general ledger, with adjustments applied and converted to cash
 * basis when asked, feeds a per-period dictionary of summed base amounts keyed by profit and loss
 * account. The chart of accounts is then walked in order: subtotal markers become total rows, and
 * accounts and groups become rows through the recursive getRow. Every account cell reads the
 * shared balance array and links to a transaction drill-down for its period and division.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Query = TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement
{
    [ProtoBuf.ProtoContract]
    internal sealed class ProfitAndLossStatementView : Report2<Model.ProfitAndLossStatement>
    {
        public override string Name => Strings.ProfitAndLossStatement;

        public override BusinessTemplate ParentHandler => new ProfitAndLossStatementList(){ FileID = FileID };

        public override BusinessTemplate EditHandler => new ProfitAndLossStatementForm(){ FileID = FileID, Key = Key };

        public override ViewModel GetViewModel(Model.ProfitAndLossStatement report)
        {
            // **********************************************
            // * Build the title and subtitle strings, etc. *
            // **********************************************

            ViewModel output = new ViewModel();

            if (report.Rounding == Model.Enums.Rounding.Whole)
            {
                output.WholeNumbers = true;
            }

            if (!String.IsNullOrWhiteSpace(report.Title))
            {
                output.Title = report.Title;
            }

            // Periods must hold at least one entry, or Min and Max throw. The subtitle spans the
            // earliest FromDate to the latest ToDate across all columns, whatever their order.
            DateTime startDate = report.Periods.Min(p => p.FromDate);
            DateTime endDate = report.Periods.Max(p => p.ToDate);
            output.Subtitle = String.Format(Strings.For_the_period_from_XXX_to_XXX, startDate.ToLocalShortDisplayString(), endDate.ToLocalShortDisplayString());

            // The basis line appears only when the file has at least one sales or purchase
            // invoice; otherwise Subtitle2 stays unset.
            if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
            {
                output.Subtitle2 = Strings.AccrualBasis;

                if (report.AccountingMethod == AccountingBasis.Cash)
                {
                    output.Subtitle2 = Strings.CashBasis;
                }
            }

            // Get a lookup for divisions.
            Dictionary<Guid, string> divisionNames = ApplicationData.Get(FileID).OfType<Division>().ToDictionary(x => x.Key, x => x.Name);

            // **************************
            // * Build the report table *
            // **************************

            // Add columns

            for (var i = 0; i < report.Periods.Length; i++)
            {
                // The column name takes the first match of this order: an explicit ColumnName,
                // then the name of a division that exists, then the period's ToDate. A period with
                // a division but a blank ColumnName shows the division's name. A division key
                // missing from the lookup falls back to the date.
                var columnName = report.Periods[i].ToDate.ToLocalShortDisplayString();

                if (report.Periods[i].Division.HasValue && divisionNames.ContainsKey(report.Periods[i].Division.Value))
                {
                    columnName = divisionNames[report.Periods[i].Division.Value];
                }

                if (!String.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
                {
                    columnName = report.Periods[i].ColumnName;
                }

                // Only the first period's column is bold.
                output.Columns.Add(new Column {
                    Name = columnName,
                    NumberStyle = NumberStyle.CurrencyParentheses,
                    IsBold = i == 0
                });
            }

            // ****************************************
            // * Calculate the periodic base balances *
            // ****************************************

            // Get a list of all dates needed to query the GL for base balances. We need to adjust the FromDates because we need a value for the day before as well as the reqeusted range.

            List<DateTime> dates = new List<DateTime>();
            // Each FromDate is moved back one day so cash conversion also has the balance just
            // before the period opens. Dates equal to DateTime.MinValue are skipped because
            // AddDays(-1) on them would throw ArgumentOutOfRangeException.
            dates.AddRange(report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Select(x => x.AddDays(-1)));
            dates.AddRange(report.Periods.Select(x => x.ToDate));
            // When one period ends the day before the next starts, the two produce the same date,
            // so duplicates are dropped.
            dates = dates.Distinct().ToList();

            // Get the general ledger.

            ChartOfAccountsModel chartOfAccountsModel = new ChartOfAccountsModel(FileID);

            // The adjustments are chained and each result feeds the next call, so they all apply
            // before any balance is read.
            GeneralLedger generalLedger = new GeneralLedger(FileID).
                CalculateInventoryCostOfGoodsSold().
                DisposeFixedAssets().
                DisposeIntangibleAssets().
                CalculateRealizedInvestmentGains();

            if (report.AccountingMethod == AccountingBasis.Cash)
            {
                // Cash-basis conversion runs after invoice matching and receives the dates
                // gathered above. It is skipped entirely for accrual reports.
                generalLedger = generalLedger.
                    AutomaticallyMatchSalesInvoices().
                    AutomaticallyMatchPurchaseInvoices().
                    ConvertSalesInvoicesToCashBasis2(dates.ToArray()).
                    ConvertPurchaseInvoicesToCashBasis2(dates.ToArray());
            }

            // Go get all the base balances for all profit and loss accounts.

            Dictionary<Guid, decimal>[] baseBalances = new Dictionary<Guid, decimal>[report.Periods.Length];

            for (var i = 0; i < report.Periods.Length; i++)
            {
                Model.ProfitAndLossStatement.Period period = report.Periods[i];

                if (period.Division.HasValue)
                {
                    // For each period, the ledger is revalued for that period's range. Only lines
                    // with a profit and loss account, dated within the inclusive range and tagged
                    // with the period's division, are summed per account. Accounts with no such
                    // lines are absent from the dictionary.
                    baseBalances[i] = generalLedger.
                                        RevaluateForeignExchangeAccounts(period.FromDate, period.ToDate).
                                        Where(x => x.ProfitAndLossAccount != null && x.Date >= period.FromDate && x.Date <= period.ToDate && x.Division?.Key == period.Division.Value).
                                        GroupBy(x => x.ProfitAndLossAccount.Key).
                                        ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
                }
                else
                {
                    // Without a division, lines from every division and untagged lines are summed
                    // together.
                    baseBalances[i] = generalLedger.
                                        RevaluateForeignExchangeAccounts(period.FromDate, period.ToDate).
                                        Where(x => x.ProfitAndLossAccount != null && x.Date >= period.FromDate && x.Date <= period.ToDate).
                                        GroupBy(x => x.ProfitAndLossAccount.Key).
                                        ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));
                }
            }

            // **********************
            // * Build report table *
            // **********************

            foreach (var g in chartOfAccountsModel.ProfitAndLossStatement)
            {
                // A subtotal item becomes a TotalRow holding only its name.
                if (g.IsSubtotal)
                {
                    output.Rows.Add(new TotalRow(){ Name = g.Name });
                }
                else
                {
                    // Accounts and groups go through getRow, which recurses into groups. Each call
                    // shares the same balance array, indexed by period position.
                    var row = getRow(g, report.Periods, baseBalances, report.AccountingMethod, report.AccountCodes, report.GroupsToCollapse, report.ExcludeZeroBalances);
                    output.Rows.Add(row);
                }
            }

            // The statement ends in the net profit, the total of the rows above, when the chart of
            // accounts gives it no subtotal to end in.
            if (output.Rows.LastOrDefault() is not TotalRow)
                output.Rows.Add(new TotalRow { Name = Strings.Net_profit_loss });

            output.Footer = report.Footer;

            return output;
        }

        private BaseRow getRow(ChartOfAccountsModel.Item item, Model.ProfitAndLossStatement.Period[] periods, Dictionary<Guid, decimal>[] baseBalances, AccountingBasis accountingBasis, bool showAccountCodes, Guid[] groupsToCollapse, bool excludeZeroBalances)
        {
            // Builds one row per chart item: an account becomes a SimpleRow with one cell per
            // period. A group becomes a GroupRow containing its items' rows in chart order.
            if (item is Query.GeneralLedger.ChartOfAccountsModel.Account)
            {
                Query.GeneralLedger.ChartOfAccountsModel.Account account = (Query.GeneralLedger.ChartOfAccountsModel.Account)item;

                // The row is marked ExcludeIfZero when the account is inactive or when the report
                // asks to exclude zero balances.
                SimpleRow output = new SimpleRow
                {
                    Name = showAccountCodes ? account.NameWithCode : account.Name,
                    ExcludeIfZero = account.Inactive | excludeZeroBalances
                };

                for (var i = 0; i < periods.Length; i++)
                {
                    decimal baseBalance;
                    // An account with no ledger lines in a period is missing from that dictionary,
                    // and TryGetValue leaves baseBalance at zero.
                    baseBalances[i].TryGetValue(account.Key, out baseBalance);

                    // The cell shows the ledger sum with its sign flipped, so a sum of -500
                    // displays as 500. Its handler repeats the account, basis, period range and
                    // division, so the drill-down selects the same lines.
                    output.Cells.Add(new Cell
                    {
                        Value = baseBalance * -1,
                        HttpHandler = new ProfitAndLossStatementTransactions
                        {
                            FileID = FileID,
                            ProfitAndLossAccount = item.Key,
                            CashBasis = accountingBasis == AccountingBasis.Cash,
                            From = periods[i].FromDate,
                            To = periods[i].ToDate,
                            Division = periods[i].Division
                        }
                    });
                }

                return output;
            }
            else if (item is Query.GeneralLedger.ChartOfAccountsModel.Group)
            {
                Query.GeneralLedger.ChartOfAccountsModel.Group group = (Query.GeneralLedger.ChartOfAccountsModel.Group)item;

                // IsLess follows the group's expense flag.
                GroupRow output = new GroupRow
                {
                    Key =  group.Key,
                    Name = group.Name,
                    IsLess = group.IsExpenseGroup
                };

                // A null collapse list is allowed and collapses nothing.
                if (groupsToCollapse != null && groupsToCollapse.Contains(group.Key))
                {
                    output.Collapse = true;
                }

                foreach (var item2 in group.Items)
                {
                    // Nested groups recurse with the same arguments, so the collapse, code and
                    // zero-balance settings apply at every depth.
                    output.Rows.Add(getRow(item2, periods, baseBalances, accountingBasis, showAccountCodes, groupsToCollapse, excludeZeroBalances));
                }

                return output;
            }
            else
            {
                // Any chart item that is neither an account nor a group stops the whole report
                // with an exception.
                throw new Exception();
            }
        }
    }
}
