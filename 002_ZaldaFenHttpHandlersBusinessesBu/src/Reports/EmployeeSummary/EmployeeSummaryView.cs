/*
 * Builds the employee summary report, which totals one employee's payslip earnings, deductions and
 * contributions over the report period, with one row per item. It looks up the employee, reads the
 * decimal places of that employee's currency and selects the employee's payslips dated within the
 * period. It then sums each earnings, deduction and contribution item across those payslips. Rows
 * come out as gross pay, deductions, a net pay total row and contributions, in that order. The
 * view links back to EmployeeSummaryList and edits through EmployeeSummaryForm with the same Key.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.EmployeeSummary
{
    using System;
    using System.Linq;
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Globalization;
    using TwoAccountsWebdotNet.Model;
    using TwoAccountsWebdotNet.Query;
    using ZaldaFen.Extensions;

    [global::ProtoBuf.ProtoContract]
    internal sealed class EmployeeSummaryView : Report2<TwoAccountsWebdotNet.Model.EmployeeSummary>
    {
        public override string Name => Strings.EmployeeSummary;

        public override BusinessTemplate ParentHandler => new EmployeeSummaryList { FileID = this.FileID };

        public override BusinessTemplate EditHandler => new EmployeeSummaryForm { FileID = this.FileID, Key = this.Key };

        public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.EmployeeSummary report)
        {
            var model = new Report2.ViewModel();

            var employee = ApplicationData.Get(this.FileID).SingleOrDefault<Employee>(report.Employee);
            // When no employee is found, the model is returned empty: no subtitle, columns or
            // rows.
            if (employee == null)
            {
                return model;
            }

            model.Subtitle = employee.Name;

            model.Subtitle2 = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            model.Columns.Add(new Report2.Column { Key = "total", Name = Strings.Total });

            var currencyID = employee.Currency;
            var cp = Currencies.GetCurrencyProvider(this.FileID);
            // Decimal places of the employee's currency, used to round each payslip line below;
            // for a currency with 2 places, every line rounds to cents.
            var decimalDigits = cp.Get(currencyID).GetDecimalPlaces();

            // Both date bounds are inclusive. The item lists hold every item in the file, ordered
            // by name, so an item unused on these payslips still gets a row of 0 unless
            // ExcludeZeroBalances hides it.
            var payslips = ApplicationData.Get(this.FileID).OfType<Payslip>().Where(x => x.employee == employee.Key && x.Date >= report.FromDate && x.Date <= report.ToDate).ToArray();
            var earningsItems = ApplicationData.Get(this.FileID).OfType<PayslipEarningsItem>().OrderBy(x => x.Name).ToArray();
            var deductionItems = ApplicationData.Get(this.FileID).OfType<PayslipDeductionItem>().OrderBy(x => x.Name).ToArray();
            var contributionItems = ApplicationData.Get(this.FileID).OfType<PayslipContributionItem>().OrderBy(x => x.Name).ToArray();

            var grossPayRow = new Report2.GroupRow() { Name = Strings.PayslipEarningsItems, CustomTotalText = Strings.GrossPay };
            foreach (var item in earningsItems)
            {
                // Each line is rounded before summing, null Units count as 1, and a payslip with
                // no earnings array counts as empty. Example with 2 decimal places: 2.5 units at
                // 3.333 give 8.3325, which rounds to 8.33; a line with no units at 10.005 rounds
                // to 10.01; the row shows 18.34.
                decimal value = payslips.SelectMany(x => x.Earnings ?? Array.Empty<Payslip.Earned>()).Where(x => x.Item == item.Key).Sum(x => Math.Round(x.Units.GetValueOrDefault(decimal.One) * x.UnitPrice, decimalDigits, MidpointRounding.AwayFromZero));
                var row = new Report2.SimpleRow { Name = item.Name, ExcludeIfZero = report.ExcludeZeroBalances };
                row.Cells.Add(new Report2.Cell { Value = value });
                grossPayRow.Rows.Add(row);
            }

            var deductionsRow = new Report2.GroupRow() { Name = Strings.PayslipDeductionItems, CustomTotalText = Strings.TotalDeductions, IsLess = true };
            foreach (var item in deductionItems)
            {
                decimal value = payslips.SelectMany(x => x.Deductions ?? Array.Empty<Payslip.Deduction>()).Where(x => x.Item == item.Key).Sum(x => Math.Round(x.DeductionAmount, decimalDigits, MidpointRounding.AwayFromZero));
                var row = new Report2.SimpleRow { Name = item.Name, ExcludeIfZero = report.ExcludeZeroBalances };
                // Deductions are negated, so a 40.00 deduction shows as -40.00, and the group is
                // flagged IsLess.
                row.Cells.Add(new Report2.Cell { Value = value * -1 });
                deductionsRow.Rows.Add(row);
            }

            var contributionsRow = new Report2.GroupRow() { Name = Strings.PayslipContributionItems, CustomTotalText = Strings.TotalContributions };
            foreach (var item in contributionItems)
            {
                decimal value = payslips.SelectMany(x => x.Contributions ?? Array.Empty<Payslip.Contribution>()).Where(x => x.Item == item.Key).Sum(x => Math.Round(x.ContributionAmount, decimalDigits, MidpointRounding.AwayFromZero));
                var row = new Report2.SimpleRow { Name = item.Name, ExcludeIfZero = report.ExcludeZeroBalances };
                row.Cells.Add(new Report2.Cell { Value = value });
                contributionsRow.Rows.Add(row);
            }

            // Row order is fixed: gross pay, deductions, the net pay total row, then
            // contributions, so contributions appear after net pay.
            model.Rows.Add(grossPayRow);
            model.Rows.Add(deductionsRow);
            model.Rows.Add(new Report2.TotalRow() { Name = Strings.NetPay });
            model.Rows.Add(contributionsRow);

            return model;
        }
    }
}
