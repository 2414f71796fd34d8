/*
 * Builds the expense claims summary, with one row per expense claim payer showing opening balance,
 * claims, payments, net movement and closing balance for the report period. It reads general
 * ledger entries posted to the expense claims account, groups them by payer and orders the groups
 * by payer name. The claims, payments and net movement cells open ExpenseClaimsSummaryTransactions
 * for that payer and period, with flags matching the column.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ExpenseClaimsSummary
{
    using System.Linq;
    using TwoAccountsWebdotNet.Globalization;
    using TwoAccountsWebdotNet.Model;
    using TwoAccountsWebdotNet.Model.Master;
    using TwoAccountsWebdotNet.Query.GeneralLedger;
    using ZaldaFen.Extensions;

    [global::ProtoBuf.ProtoContract]
    internal sealed class ExpenseClaimsSummaryView : Report2<TwoAccountsWebdotNet.Model.ExpenseClaimsSummary>
    {
        public override string Name => Strings.ExpenseClaimsSummary;

        public override BusinessTemplate ParentHandler => new ExpenseClaimsSummaryList { FileID = this.FileID };

        public override BusinessTemplate EditHandler => new ExpenseClaimsSummaryForm { FileID = this.FileID, Key = this.Key };

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.ExpenseClaimsSummary report)
        {
            var model = new Report2.ViewModel();

            model.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            model.Columns.Add(new Report2.Column { Name = Strings.Opening_balance });
            model.Columns.Add(new Report2.Column { Name = Strings.ExpenseClaims });
            model.Columns.Add(new Report2.Column { Name = Strings.Payments });
            model.Columns.Add(new Report2.Column { Name = Strings.Net_movement });
            model.Columns.Add(new Report2.Column { Name = Strings.Closing_balance, IsBold = true });

            foreach (var group in new GeneralLedger(this.FileID).Where(x => x.GeneralLedgerAccount.Key == AccountKeys.ExpenseClaims).GroupBy(x => x.ExpenseClaimPayer).OrderBy(x => x.Key.Name))
            {
                // ExcludeIfZero is always true here, unlike EmployeeSummaryView, where the report
                // setting decides it.
                var row = new Report2.SimpleRow()
                {
                    Name = group.Key.Name,
                    ExcludeIfZero = true,
                };

                // Ledger sums are negated, so an account total of -70 shows as 70. The opening
                // balance counts entries strictly before FromDate, while the period columns
                // include both FromDate and ToDate, so no entry is counted in both.
                var openingBalance = group.Where(x => x.Date < report.FromDate).Sum(x => x.AccountAmount) * -1;
                var expenseClaims = group.Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate).Where(x => x.Transaction is ExpenseClaim).Sum(x => x.AccountAmount) * -1;
                // Payments are all entries in the period on this account whose transaction is
                // anything other than an ExpenseClaim.
                var payments = group.Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate).Where(x => x.Transaction is not ExpenseClaim).Sum(x => x.AccountAmount) * -1;
                var netMovement = expenseClaims + payments;
                // Example: opening 50, claims 200 and payments -150 give a net movement of 50 and
                // a closing balance of 100.
                var closingBalance = openingBalance + netMovement;

                row.Cells.Add(new Report2.Cell { Value = openingBalance });
                // The opening and closing cells have no drill-down; the net movement cell sets
                // both flags to cover the claims and payments columns together.
                row.Cells.Add(new Report2.Cell { Value = expenseClaims, HttpHandler = new ExpenseClaimsSummaryTransactions { FileID = this.FileID, ExpenseClaimsPayer = group.Key.Key, From = report.FromDate, To = report.ToDate, ExpenseClaims = true } });
                row.Cells.Add(new Report2.Cell { Value = payments, HttpHandler = new ExpenseClaimsSummaryTransactions { FileID = this.FileID, ExpenseClaimsPayer = group.Key.Key, From = report.FromDate, To = report.ToDate, Payments = true } });
                row.Cells.Add(new Report2.Cell { Value = netMovement, HttpHandler = new ExpenseClaimsSummaryTransactions { FileID = this.FileID, ExpenseClaimsPayer = group.Key.Key, From = report.FromDate, To = report.ToDate, ExpenseClaims = true, Payments = true } });
                row.Cells.Add(new Report2.Cell { Value = closingBalance });

                model.Rows.Add(row);
            }

            // The total row is added once, after every payer row.
            model.Rows.Add(new Report2.TotalRow());


            return model;
        }
    }
}
