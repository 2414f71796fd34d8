/*
 * Builds a statement of changes in equity with one group per equity account and one cell per
 * report period. Each group holds an opening balance, a profit-or-loss row for retained earnings,
 * and movement rows grouped by description. GetViewModel first derives titles and column headings
 * from the report. It then prepares a ledger with inventory cost, asset disposals and realized
 * investment gains applied, converting invoices to cash basis when the report asks for it.
 * Movement cells link to StatementOfChangesInEquityTransactions with the same account, period,
 * basis and description, so each figure can be opened to its lines.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
    [ProtoContract]
    internal sealed class StatementOfChangesInEquityView : Report2<TwoAccountsWebdotNet.Model.StatementOfChangesInEquity>
    {
        public override string Name
        {
            get { return Strings.StatementOfChangesInEquity; }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new StatementOfChangesInEquityList()
                {
                    FileID = this.FileID,
                };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                return new StatementOfChangesInEquityForm()
                {
                    FileID = this.FileID,
                    Key = this.Key,
                };
            }
        }

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.StatementOfChangesInEquity report)
        {
            var m = new Report2.ViewModel();

            if (!string.IsNullOrWhiteSpace(report.Title))
            {
                m.Title = report.Title;
            }

            if (report.Rounding == Rounding.WholeNumbers)
            {
                m.WholeNumbers = true;
            }

            // Periods must be non-empty here, because Min and Max throw on an empty sequence of
            // DateTime. The subtitle spans the earliest start to the latest end, whatever order
            // the periods are in.
            var from = report.Periods.Min(p => p.FromDate);
            var to = report.Periods.Max(p => p.ToDate);

            m.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, from.ToLocalShortDisplayString(), to.ToLocalShortDisplayString());

            // Subtitle2 stays unset unless the file holds at least one sales or purchase invoice.
            if (ApplicationData.Get(this.FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(this.FileID).OfType<PurchaseInvoice>().Any())
            {
                m.Subtitle2 = Strings.AccrualBasis;
                if (report.AccountingMethod == AccountingBasis.Cash)
                {
                    m.Subtitle2 = Strings.CashBasis;
                }
            }

            // A column is headed by its period's end date unless a column name is set, and only
            // the first column is bold.
            for (int i = 0; i < report.Periods.Length; i++)
            {
                var heading = report.Periods[i].ToDate.ToLocalShortDisplayString();
                if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
                {
                    heading = report.Periods[i].ColumnName;
                }
                m.Columns.Add(new Report2.Column() { Name = heading, NumberStyle = Report2.NumberStyle.CurrencyParentheses, IsBold = (i == 0) });
            }

            // list of dates that will produce a complete and disjoint cover of from and to
            List<DateTime> dates = new List<DateTime>();
            // Each period contributes the day before its start and its own end. A start equal to
            // DateTime.MinValue is skipped, since subtracting a day from it would throw. For
            // example, a period from day 10 to day 20 contributes day 9 and day 20.
            dates.AddRange(report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Select(x => x.AddDays(-1.0)));
            dates.AddRange(report.Periods.Select(x => x.ToDate));
            // Where one period ends the day before the next begins, both contribute the same date,
            // and Distinct keeps one copy.
            dates = dates.Distinct().ToList();

            // Single throws unless exactly one balance sheet group has the equity key.
            var equity = new ChartOfAccountsModel(this.FileID).BalanceSheet.Single(x => x.Key == ChartOfAccountGroups.Equity);
            var general_ledger = new GeneralLedger(this.FileID).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains();

            if (report.AccountingMethod == AccountingBasis.Cash)
            {
                // Sales invoices are matched and converted before purchase invoices, and both
                // conversions receive the same cut-off dates, before any per-period filtering
                // below.
                general_ledger = general_ledger.AutomaticallyMatchSalesInvoices(null).ConvertSalesInvoicesToCashBasis2(dates.ToArray()).AutomaticallyMatchPurchaseInvoices(null).ConvertPurchaseInvoicesToCashBasis2(dates.ToArray());
            }

            var all = equity.GetAllAccounts();

            foreach (var account in all)
            {
                var newGroup = new Report2.GroupRow() { Name = account.Name, CustomTotalText = Strings.BalanceAtEndOfPeriod };

                // Opening rows always set ExcludeIfZero, while movement rows follow
                // report.ExcludeZeroBalances.
                var begin_of_period = new Report2.SimpleRow() { Name = Strings.BalanceAtBeginningOfPeriod, ExcludeIfZero = true };

                for (int i = 0; i < report.Periods.Length; i++)
                {
                    // The opening balance is the negated sum of base amounts dated strictly before
                    // the period start.
                    var sum_of_transactions_before_period = general_ledger.Where(x => x.GeneralLedgerAccount.Key == account.Key).Where(x => x.Date < report.Periods[i].FromDate).Sum(x => x.BaseAmount) * -1.0m;

                    if (account.Key == AccountKeys.RetainedEarnings)
                    {
                        // For retained earnings, profit-and-loss revaluation amounts up to the day
                        // before the start are subtracted, which equals adding them inside the
                        // negated sum. A start at DateTime.MinValue has nothing before it, so zero
                        // is used and AddDays(-1) is avoided.
                        var revaluations = report.Periods[i].FromDate > DateTime.MinValue ? general_ledger.RevaluateForeignExchangeAccounts(null, report.Periods[i].FromDate.AddDays(-1.0)).Where(x => x.GeneralLedgerAccount.IsProfitAndLossAccount).Where(x => x.Date < report.Periods[i].FromDate).Sum(x => x.BaseAmount) : 0m;
                        sum_of_transactions_before_period -= revaluations;
                    }

                    begin_of_period.Cells.Add(new Report2.Cell() { Value = sum_of_transactions_before_period });
                }

                newGroup.Rows.Add(begin_of_period);

                if (account.Key == AccountKeys.RetainedEarnings)
                {
                    var profitloss = new Report2.SimpleRow() { Name = Strings.ProfitLossForThePeriod };
                    for (int i = 0; i < report.Periods.Length; i++)
                    {
                        // The foreign exchange revaluation covers the same range as the filter.
                        // Profit or loss is then the negated sum of profit-and-loss lines dated
                        // from FromDate to ToDate inclusive.
                        var sum_of_transactions_in_period = general_ledger.RevaluateForeignExchangeAccounts(report.Periods[i].FromDate, report.Periods[i].ToDate).Where(x => x.GeneralLedgerAccount.IsProfitAndLossAccount).Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1.0m;
                        profitloss.Cells.Add(new Report2.Cell() { Value = sum_of_transactions_in_period });
                    }

                    newGroup.Rows.Add(profitloss);
                }

                // Lines are grouped by the line's description when it has one, otherwise by the
                // transaction's description, otherwise by its name. Transactions sharing that text
                // fall into one row, and rows are ordered by the text.
                foreach (var description in general_ledger.Where(x => x.GeneralLedgerAccount.Key == account.Key).GroupBy(x => x.TransactionLine?.GetDescriptionOrNull(x.Transaction) == null ? x.Transaction.GetDescriptionOrNull() ?? x.Transaction.GetName() : x.TransactionLine.GetDescriptionOrNull(x.Transaction)).OrderBy(x => x.Key))
                {
                    var newRow = new Report2.SimpleRow() { Name = description.Key, ExcludeIfZero = report.ExcludeZeroBalances };

                    for (int i = 0; i < report.Periods.Length; i++)
                    {
                        // Each cell sums only this group's lines inside the period, inclusive at
                        // both ends, with the same sign flip as the opening balance.
                        var sum_of_transactions_in_period = description.Where(x => x.Date >= report.Periods[i].FromDate).Where(x => x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1.0m;
                        newRow.Cells.Add(new Report2.Cell()
                        {
                            Value = sum_of_transactions_in_period,
                            HttpHandler = new StatementOfChangesInEquityTransactions()
                            {
                                FileID = FileID,
                                Account = account.Key,
                                From = report.Periods[i].FromDate,
                                To = report.Periods[i].ToDate,
                                AccountingBasis = report.AccountingMethod,
                                Description = description.Key
                            }
                        });
                    }

                    newGroup.Rows.Add(newRow);
                }

                m.Rows.Add(newGroup);
            }

            string EquityTitle = Strings.Equity;
            // Single requires exactly one Equity record in the file. Its name, when not blank,
            // replaces the default wording of the total row.
            var equityRecord = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.Equity>();
            if (!string.IsNullOrWhiteSpace(equityRecord.Name))
            {
                EquityTitle = equityRecord.Name;
            }
            m.Rows.Add(new Report2.TotalRow() { Name = string.Format(Strings.Total_XXX, EquityTitle) });

            m.Footer = report.Footer;

            return m;
        }
    }
}
