/*
 * Builds the view model for a receipts and payments summary, with one currency column per period.
 * General ledger entries from receipts, payments, inter-account transfers and expense claims are
 * grouped by account and summed per period. They are split by sign into a Receipts group and a
 * Payments group, each with one row per non-cash account. Cash-at-bank entries from
 * RevaluateForeignExchangeAccounts, recomputed for each period, fill the opening cash, foreign
 * exchange and adjustment rows that follow the total rows. Each account amount cell links to a
 * transactions handler for that account and date range.
 */
using ProtoBuf;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReceiptsAndPaymentsSummary
{
    [ProtoContract]
    internal sealed class ReceiptsAndPaymentsSummaryView : Report2<TwoAccountsWebdotNet.Model.ReceiptsAndPaymentsSummary>
    {
        public override string Name => Strings.ReceiptsAndPaymentsSummary;

        public override BusinessTemplate ParentHandler => new ReceiptsAndPaymentsSummaryList() { FileID = FileID };

        public override BusinessTemplate EditHandler => new ReceiptsAndPaymentsSummaryForm() { FileID = FileID, Key = Key };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.ReceiptsAndPaymentsSummary report)
        {
            var result = new ViewModel();
            if (!string.IsNullOrWhiteSpace(report.Title))
            {
                result.Title = report.Title;
            }

            // When Periods is null, no subtitle or columns are added. Every per-period loop also
            // runs zero times, because comparing i with a null length is false.
            if (report.Periods != null)
            {
                // The subtitle spans the earliest start to the latest end across all periods,
                // whatever their order.
                var fromDate = report.Periods.Min(p => p.FromDate);
                var toDate = report.Periods.Max(p => p.ToDate);
                result.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, fromDate.ToLocalShortDisplayString(), toDate.ToLocalShortDisplayString());
            }
            for (var i = 0; i < report.Periods?.Length; i++)
            {
                var name = report.Periods[i].ToDate.ToLocalShortDisplayString();
                if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
                {
                    name = report.Periods[i].ColumnName;
                }

                // Only the first period's column is bold. Column order follows the Periods array.
                result.Columns.Add(new Column() { Name = name, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0 });
            }

            var generalLedger = new GeneralLedger(FileID);
            var cashAtBankTransactions = generalLedger.Where(x => x.Transaction is Receipt || x.Transaction is Payment || x.Transaction is InterAccountTransfer || x.Transaction is ExpenseClaim);
            // Cash-at-bank accounts appear in these groups too and are skipped below, so each row
            // reports the other side of the cash movement.
            var flowOfCash = cashAtBankTransactions.GroupBy(x => x.GeneralLedgerAccount);
            // Pass 0 builds Receipts and pass 1 builds Payments. Every non-cash account gets a row
            // in both groups.
            for (var direction = 0; direction < 2; direction++)
            {
                var name = direction == 0 ? Strings.Receipts : Strings.Payments;
                var parentRow = new GroupRow() { Name = name, IsLess = direction == 1 };
                // Accounts sort by name, or by code and name when AccountCodes is set, so the
                // order matches the row labels.
                foreach (var details in flowOfCash.OrderBy(x => !report.AccountCodes ? x.Key.GetName() : x.Key.GetCodeAndName()))
                {
                    if (!details.Key.IsCashAtBank)
                    {
                        // A row is flagged ExcludeIfZero when the report asks for it or when the
                        // account is inactive.
                        var excludeIfZero = report.ExcludeZeroBalances;
                        if (!excludeIfZero && details.Key is ProfitAndLossStatementAccount profitAndLossAccount)
                        {
                            excludeIfZero = profitAndLossAccount.Inactive;
                        }
                        if (!excludeIfZero && details.Key is BalanceSheetAccount balanceSheetAccount)
                        {
                            excludeIfZero = balanceSheetAccount.Inactive;
                        }
                        var row = new SimpleRow() { Name = report.AccountCodes ? details.Key.GetCodeAndName() : details.Key.GetName(), ExcludeIfZero = excludeIfZero };
                        for (var i = 0; i < report.Periods?.Length; i++)
                        {
                            // Dates are inclusive at both ends. Example: a period total of -100 is
                            // kept in pass 0 and flipped to 100. In pass 1 it is zeroed. A total
                            // of 40 is zeroed in pass 0 and becomes -40 in pass 1.
                            var amount = details.ToArray().Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount);
                            if (direction == 0 && amount > 0)
                            {
                                amount = 0;
                            }
                            if (direction == 1 && amount < 0)
                            {
                                amount = 0;
                            }
                            amount *= -1;

                            // The drill-down uses the same account and dates. ReverseSign is set
                            // only for the Receipts group.
                            row.Cells.Add(new Cell() { Value = amount, HttpHandler = new ReceiptsAndPaymentsSummaryTransactions() { FileID = FileID, Account = details.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate, ReverseSign = direction == 0 } });
                        }

                        parentRow.Rows.Add(row);
                    }
                }

                result.Rows.Add(parentRow);
            }

            // This total row is added with a name only; no cells are set on it here.
            result.Rows.Add(new TotalRow() { Name = Strings.NetIncreaseOrDecreaseInCashHeld });

            var atTheBeginning = new SimpleRow() { Name = Strings.CashAtTheBeginningOfThePeriod };
            var foreignExchangeGain = new SimpleRow() { Name = Strings.ForeignExchangeGain };
            var adjustments = new SimpleRow() { Name = Strings.Adjustments };
            for (var i = 0; i < report.Periods?.Length; i++)
            {
                // The ledger is rebuilt and revalued for each period, and only entries on
                // cash-at-bank accounts are kept.
                var foreignExchangeGainAndLoss = new GeneralLedger(FileID).RevaluateForeignExchangeAccounts(report.Periods[i].FromDate, report.Periods[i].ToDate)
                    .GroupBy(x => x.GeneralLedgerAccount)
                    .Where(x => x.Key.IsCashAtBank)
                    .SelectMany(x => x)
                    .ToArray();

                // Opening cash is the sum of all cash entries dated before the period start.
                var from = foreignExchangeGainAndLoss.Where(x => x.Date < report.Periods[i].FromDate).Sum(x => x.BaseAmount);

                // Entries dated exactly on the period end with no transaction fill the foreign
                // exchange row.
                var foreignExchange = foreignExchangeGainAndLoss.Where(x => x.Date == report.Periods[i].ToDate && x.Transaction is null).Sum(x => x.BaseAmount);

                // Journal entries on cash accounts within the period fill the adjustments row.
                var adjust = foreignExchangeGainAndLoss.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && x.Transaction is JournalEntry).Sum(x => x.BaseAmount);

                atTheBeginning.Cells.Add(new Cell() { Value = from });
                foreignExchangeGain.Cells.Add(new Cell() { Value = foreignExchange });
                adjustments.Cells.Add(new Cell() { Value = adjust });
            }

            result.Rows.Add(atTheBeginning);
            // The foreign exchange and adjustment rows appear only when at least one period has a
            // non-zero value.
            if (foreignExchangeGain.Cells.Any(x => x.Value.HasValue && x.Value.Value != 0))
            {
                result.Rows.Add(foreignExchangeGain);
            }
            if (adjustments.Cells.Any(x => x.Value.HasValue && x.Value.Value != 0))
            {
                result.Rows.Add(adjustments);
            }

            // The closing total row follows the opening, foreign exchange and adjustment rows, and
            // the report footer is copied unchanged.
            result.Rows.Add(new TotalRow() { Name = Strings.CashAtTheEndOfThePeriod });
            result.Footer = report.Footer;
            return result;
        }
    }
}
