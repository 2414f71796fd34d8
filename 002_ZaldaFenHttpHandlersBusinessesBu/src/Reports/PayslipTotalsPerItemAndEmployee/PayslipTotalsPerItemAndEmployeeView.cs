/*
 * Builds the on-screen model for the payslip totals report. It adds one column per selected
 * period, then earnings, deduction and contribution sections. Each section has a group row per
 * payslip item, sorted by item name, and under it one row per employee holding the sum of
 * BaseAmount for each period. Only general ledger transactions that carry an employee are counted.
 * Gross pay and net pay total rows sit after the earnings and deduction sections. ParentHandler
 * and EditHandler link back to the list and to the form for the same FileID and Key.
 */
using ProtoBuf;
using Report = LanlaToWebdotNet.Model.PayslipTotalsPerItemAndEmployee;
using LanlaToWebdotNet.Globalization;
using ZaldaFen.Extensions;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Query.GeneralLedger;
using LanlaToWebdotNet.Model;
using System.Linq;
using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipTotalsPerItemAndEmployee
{
    [ProtoContract]
    internal sealed class PayslipTotalsPerItemAndEmployeeView : Report2<Report>
    {
        public override string Name => Strings.PayslipTotalsPerItemAndEmployee;

        /// <summary>
        /// A new handler is built on every access, carrying this report's FileID so the list opens
        /// for the same business.
        /// </summary>
        public override BusinessTemplate ParentHandler => new PayslipTotalsPerItemAndEmployeeList { FileID = FileID };

        public override BusinessTemplate EditHandler => new PayslipTotalsPerItemAndEmployeeForm { FileID = FileID, Key = Key };

        /// <summary>
        /// report.Periods must hold at least one period, because the subtitle reads the period
        /// dates and an empty array throws.
        /// </summary>
        public override Report2.ViewModel GetViewModel(Report report)
        {
            var result = new Report2.ViewModel();

            // The subtitle spans from the earliest period start to the latest period end.
            result.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.Periods.Min(x => x.FromDate).ToLocalShortDisplayString(), report.Periods.Max(x => x.ToDate).ToLocalShortDisplayString());

            var amountDecimalPlaces = (ApplicationData.Get(FileID).Single<BaseCurrency>() as Currency).GetDecimalPlaces();

            // Column keys are numbered from 1, so three periods give Amount1, Amount2 and Amount3.
            for (var columnIndex = 0; columnIndex < report.Periods.Length; columnIndex++)
            {
                var columnName = report.Periods[columnIndex].ColumnName;

                // A period without a usable name is labelled with its own from and to dates joined
                // by a space.
                if (string.IsNullOrWhiteSpace(columnName))
                    columnName = report.Periods[columnIndex].FromDate.ToLocalShortDisplayString() + " " + report.Periods[columnIndex].ToDate.ToLocalShortDisplayString();

                result.Columns.Add(new Report2.Column { Key = "Amount" + (columnIndex + 1), Name = columnName });
            }

            // This is a deferred LINQ query, so the ledger is filtered again each time one of the
            // three sections below enumerates it.
            var filteredGeneralLedgerTransactions = new GeneralLedger(FileID).Where(x => x.Employee != null);

            foreach (var earningsItem in filteredGeneralLedgerTransactions.Where(x => x.PayslipEarningsItem != null).GroupBy(x => x.PayslipEarningsItem).OrderBy(x => x.Key.Name))
            {
                var groupRow = new Report2.GroupRow { Name = earningsItem.Key.Name };

                // Employee rows keep the order in which each employee first appears in the ledger,
                // not alphabetical order.
                foreach (var employee in earningsItem.GroupBy(x => x.Employee))
                {
                    // ExcludeIfZero lets the rendering drop employees whose totals are zero in
                    // every period.
                    var simpleRow = new Report2.SimpleRow { Name = employee.Key.Name, ExcludeIfZero = true };

                    foreach (var period in report.Periods)
                    {
                        // Both bounds are inclusive. For a period from 1 to 31, transactions dated
                        // 1 and 31 are both counted. A transaction that falls in two overlapping
                        // periods is counted in each.
                        var total = employee.Where(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum(x => x.BaseAmount);

                        // Cells are added in period order, so cell n lines up with column
                        // Amount(n+1).
                        simpleRow.Cells.Add(new Report2.Cell { Value = total });
                    }

                    groupRow.Rows.Add(simpleRow);
                }

                result.Rows.Add(groupRow);
            }

            // Placed right after the earnings groups so that Gross pay follows them in the row
            // order.
            result.Rows.Add(new Report2.TotalRow { Name = Strings.GrossPay });

            foreach (var deductionItem in filteredGeneralLedgerTransactions.Where(x => x.PayslipDeductionItem != null).GroupBy(x => x.PayslipDeductionItem).OrderBy(x => x.Key.Name))
            {
                // IsLess marks deduction groups as amounts taken away in the report layout.
                var groupRow = new Report2.GroupRow { Name = deductionItem.Key.Name, IsLess = true };

                foreach (var employee in deductionItem.GroupBy(x => x.Employee))
                {
                    var simpleRow = new Report2.SimpleRow { Name = employee.Key.Name, ExcludeIfZero = true };

                    foreach (var period in report.Periods)
                    {
                        var total = employee.Where(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum(x => x.BaseAmount);

                        simpleRow.Cells.Add(new Report2.Cell { Value = total });
                    }

                    groupRow.Rows.Add(simpleRow);
                }

                result.Rows.Add(groupRow);
            }

            // Net pay comes after the deduction groups, in the same way that Gross pay follows
            // earnings.
            result.Rows.Add(new Report2.TotalRow { Name = Strings.NetPay });

            // This group has no name of its own. It holds the contribution item groups and carries
            // the custom total caption and the stand-out styling.
            var totalContributionsGroup = new Report2.GroupRow { CustomTotalText = Strings.TotalContributions, MakeTotalStandOut = true };

            // Contribution lines are taken only from profit and loss accounts. Transactions for
            // the same contribution item on other accounts are left out of this section.
            foreach (var contributionItem in filteredGeneralLedgerTransactions.Where(x => x.PayslipContributionItem != null && x.GeneralLedgerAccount.IsProfitAndLossAccount).GroupBy(x => x.PayslipContributionItem).OrderBy(x => x.Key.Name))
            {
                var groupRow = new Report2.GroupRow { Name = contributionItem.Key.Name };

                foreach (var employee in contributionItem.GroupBy(x => x.Employee))
                {
                    var simpleRow = new Report2.SimpleRow { Name = employee.Key.Name, ExcludeIfZero = true };

                    foreach (var period in report.Periods)
                    {
                        var total = employee.Where(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum(x => x.BaseAmount);

                        simpleRow.Cells.Add(new Report2.Cell { Value = total });
                    }

                    groupRow.Rows.Add(simpleRow);
                }

                totalContributionsGroup.Rows.Add(groupRow);
            }

            // Added after every contribution item group, so its total caption closes the report.
            result.Rows.Add(totalContributionsGroup);

            return result;
        }
    }
}
