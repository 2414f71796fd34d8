/*
 * Builds the capital accounts summary with one row per capital account: an opening balance, a
 * movement column for each capital sub-account used in the period, and a closing balance.
 * GetViewModel reads the capital-account control transactions up to the end date and derives the
 * sub-account columns from those in the period. For each account it sums earlier amounts into the
 * opening balance and in-period amounts per sub-account into movements. Each movement cell links
 * to a CapitalAccountsSummaryTransactions drill-down.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Globalization.CodeGenerator;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    [ProtoContract]
    [GenerateTranslatableStrings(true)]
    internal sealed class CapitalAccountsSummaryView : Report2<TwoAccountsWebdotNet.Model.CapitalAccountsSummary>
    {
        public override string Name => Strings.CapitalAccountsSummary;
        public override BusinessTemplate ParentHandler =>
            new CapitalAccountsSummaryList { FileID = FileID };

        public override BusinessTemplate EditHandler =>
            new CapitalAccountsSummaryForm { FileID = FileID, Key = Key };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.CapitalAccountsSummary report)
        {
            ViewModel result = new()
            {
                Title = report.Title,
            };

            // Only NoDecimals turns on whole numbers; every other rounding value leaves the
            // default.
            if (report.Rounding is Rounding.NoDecimals)
            {
                result.WholeNumbers = true;
            }
            result.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX,
                report.FromDate.ToLocalShortDisplayString(),
                report.ToDate.ToLocalShortDisplayString());
            result.Footer = report.Footer;
            System.Collections.Generic.Dictionary<Guid, CapitalAccount> accounts = ApplicationData.Get(FileID)
                .OfType<CapitalAccount>()
                .ToDictionary(x => x.Key);
            System.Collections.Generic.Dictionary<Guid, SubAccount> subAccounts = ApplicationData.Get(FileID)
                .OfType<SubAccount>()
                .ToDictionary(x => x.Key);

            // Later transactions are cut here. Earlier ones stay so that opening balances come
            // from the same array.
            GeneralLedgerTransaction[] transactions = new GeneralLedger(FileID)
                .Where(x => x.Date <= report.ToDate && x.GeneralLedgerAccount.IsControlAccountForCapitalAccounts)
                .ToArray();
            // Columns come only from in-period transactions, most used first, so a sub-account
            // used only before FromDate gets no column. Transactions with no sub-account form a
            // null group, shown as Suspense.
            SubAccount[] subAccountKeys = transactions
                .Where(x => x.Date >= report.FromDate)
                .GroupBy(x => x.CapitalSubaccount)
                .OrderByDescending(x => x.Count())
                .Select(x => x.Key)
                .ToArray();

            // Layout is opening balance, one column per subAccountKeys entry, then closing
            // balance. With two sub-accounts that makes four columns, and every row adds four
            // cells in that order.
            result.Columns.Add(new Report2.Column { Name = Strings.Opening_balance, NumberStyle = NumberStyle.CurrencyParentheses });
            foreach (SubAccount key in subAccountKeys)
            {
                if (key is null)
                {
                    result.Columns.Add(new Report2.Column { Name = Strings.Suspense, NumberStyle = NumberStyle.CurrencyParentheses });
                }
                else
                {
                    result.Columns.Add(new Report2.Column { Name = key.Name, NumberStyle = NumberStyle.CurrencyParentheses });
                }
            }
            result.Columns.Add(new Report2.Column { Name = Strings.Closing_balance, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = true });

            // Only accounts with a transaction up to ToDate get a row, and the rows are sorted by
            // account name.
            foreach (var transactionsByAccount in transactions.GroupBy(x => x.CapitalAccount)
                         .OrderBy(x => x.Key.Name))
            {
                // This accumulates the closing balance. For example, an opening
                // of 100 with movements of 30 and -20 gives 110.
                decimal closingBalance = new();
                // The comparison is strict, so a transaction dated on FromDate counts as a
                // movement and not as opening balance.
                decimal openingBalance = transactionsByAccount
                    .Where(x => x.Date < report.FromDate)
                    .Sum(x => x.AccountAmount);

                // The sign is reversed on opening balance and on movements alike. An opening
                // balance of 100 shows as -100, and the closing balance sums the reversed figures.
                if (report.ReverseSigns)
                {
                    openingBalance *= -1m;
                }

                closingBalance += openingBalance;

                Report2.SimpleRow row = new()
                {
                    Name = transactionsByAccount.Key.Name,
                    ExcludeIfZero = report.ExcludeZeroBalances
                };
                row.Cells.Add(new Report2.Cell { Value = openingBalance });

                foreach (SubAccount subAccount in subAccountKeys)
                {
                    // Equals on the keys lets a null sub-account match the Suspense column. A
                    // sub-account with no transactions for this account yields a zero cell.
                    decimal amount = transactionsByAccount
                        .Where(x => x.Date >= report.FromDate && Equals(x.CapitalSubaccount?.Key, subAccount?.Key))
                        .Sum(x => x.AccountAmount);
                    if (report.ReverseSigns)
                    {
                        amount *= -1m;
                    }

                    closingBalance += amount;

                    // The drill-down gets the report's whole date range. For the Suspense column
                    // its sub-account is null.
                    row.Cells.Add(new Report2.Cell
                    {
                        HttpHandler = new CapitalAccountsSummaryTransactions
                        {
                            FileID = FileID,
                            From = report.FromDate,
                            To = report.ToDate,
                            CapitalAccount = transactionsByAccount.Key.Key,
                            CapitalSubaccount = subAccount?.Key,
                        },
                        Value = amount
                    });
                }

                row.Cells.Add(new Report2.Cell { Value = closingBalance });
                result.Rows.Add(row);
            }

            result.Rows.Add(new Report2.TotalRow());
            return result;
        }
    }
}
