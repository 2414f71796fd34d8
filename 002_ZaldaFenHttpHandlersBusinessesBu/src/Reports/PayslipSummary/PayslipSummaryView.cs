/*
 * Builds the payslip summary report. For each employee with payslips dated within the report
 * period, it totals gross pay, deductions, net pay and contributions, and it groups employees by
 * their currency. Payslips are first bucketed by employee key so that each employee's payslips can
 * be looked up directly. When only one currency group exists, the grouping is flattened into plain
 * rows with a single total.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using Query = TwoAccountsWebdotNet.Query;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoContract]
    internal sealed class PayslipSummaryView : Report2<Model.PayslipSummary>
    {
        public override string Name
        {
            get
            {
                return Strings.PayslipSummary;
            }
        }

        public override BusinessTemplate ParentHandler
        {
            get
            {
                return new PayslipSummaryList
                {
                    FileID = FileID
                };
            }
        }

        public override BusinessTemplate EditHandler
        {
            get
            {
                return new PayslipSummaryForm
                {
                    FileID = FileID,
                    Key = Key
                };
            }
        }

        public override ViewModel GetViewModel(Model.PayslipSummary report)
        {
            var viewModel = new ViewModel();

            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

            var employees = ApplicationData.Get(FileID).OfType<Employee>().ToDictionary(x => x.Key);

            viewModel.Columns.Add(new Column { Name = Strings.GrossPay });
            viewModel.Columns.Add(new Column { Name = Strings.TotalDeductions });
            viewModel.Columns.Add(new Column { Name = Strings.NetPay, IsBold = true });
            viewModel.Columns.Add(new Column { Name = Strings.TotalContributions });

            // Payslips with no employee, or whose employee key is not in the file, are dropped;
            // both period bounds are inclusive.
            var payslips = ApplicationData.Get(FileID).OfType<Payslip>().Where(x => x.employee.HasValue && employees.ContainsKey(x.employee.Value) && x.Date >= report.FromDate && x.Date <= report.ToDate).GroupBy(x => x.employee.Value).ToDictionary(x => x.Key, x => x.ToArray());

            var currencies = Query.Currencies.GetCurrencyProvider(FileID);

            // A group row is added for each currency, even if none of its employees has payslips
            // in the period.
            foreach (var currency in employees.Values.GroupBy(x => currencies.Get(x.Currency)))
            {
                var groupRow = new GroupRow { Name = currency.Key.GetDisplayName(), MakeTotalStandOut = true };

                foreach (var employee in currency.OrderBy(x => x.Name))
                {
                    if (payslips.ContainsKey(employee.Key))
                    {
                        var row = new SimpleRow { Name = employee.NameWithCode, ExcludeIfZero = true };

                        // Each earning line is Units (one when missing) times UnitPrice, rounded
                        // to the currency's decimal places away from zero before summing; for
                        // example, 3 × 10.005 at two decimals gives 30.02. Payslips with a null
                        // earnings list add nothing.
                        var gross = payslips[employee.Key].Where(x => x.Earnings != null).Sum(x => x.Earnings.Sum(y => Math.Round((y.Units ?? decimal.One) * y.UnitPrice, currency.Key.GetDecimalPlaces(), MidpointRounding.AwayFromZero)));
                        // Deductions and contributions are summed as stored, without rounding.
                        var deductions = payslips[employee.Key].Where(x => x.Deductions != null).Sum(x => x.Deductions.Sum(y => y.DeductionAmount));
                        var contributions = payslips[employee.Key].Where(x => x.Contributions != null).Sum(x => x.Contributions.Sum(y => y.ContributionAmount));
                        // Net pay subtracts only deductions; contributions are reported but do not
                        // reduce it.
                        var net = gross - deductions;

                        row.Cells.Add(new Cell { Value = gross });
                        row.Cells.Add(new Cell { Value = deductions });
                        row.Cells.Add(new Cell { Value = net });
                        row.Cells.Add(new Cell { Value = contributions });

                        groupRow.Rows.Add(row);
                    }
                }

                viewModel.Rows.Add(groupRow);
            }

            // With exactly one currency group, its employee rows replace the group and a TotalRow
            // is appended. With several groups, each group keeps its own total, and with no
            // employees no total row is added.
            if (viewModel.Rows.Count == 1)
            {
                var x = viewModel.Rows[0];
                viewModel.Rows.Clear();
                viewModel.Rows.AddRange(x.GetSimpleRows());
                viewModel.Rows.Add(new TotalRow());
            }

            return viewModel;
        }
    }
}
