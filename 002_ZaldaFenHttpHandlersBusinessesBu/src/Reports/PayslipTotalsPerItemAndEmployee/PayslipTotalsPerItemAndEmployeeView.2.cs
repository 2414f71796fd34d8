/*
 * Builds the view model for a payroll report that totals general ledger amounts per payslip item
 * and per employee, with one column per report period. The subtitle spans from the earliest period
 * start to the latest period end. Ledger transactions tied to an employee are then scanned in
 * three passes: earnings items followed by a gross pay total, deduction items marked as subtracted
 * followed by a net pay total, and contribution items collected under one total group. Each cell
 * sums BaseAmount for one employee over that period's inclusive date range. ParentHandler and
 * EditHandler point back to the list and to the form for the same key.
 */
using System;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System.Linq;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipTotalsPerItemAndEmployee
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipTotalsPerItemAndEmployeeView : Report2<TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee>
    {
        public override string Name
        {
            get
            {
                return Strings.PayslipTotalsPerItemAndEmployee;
            }
        }

        /// <summary>
        /// Returns a new list handler on each call, scoped to the same file.
        /// </summary>
        public override ZaldaFen.HttpHandlers.Businesses.Business.BusinessTemplate ParentHandler
        {
            get
            {
                return new PayslipTotalsPerItemAndEmployeeList()
                {
                    FileID = FileID
                };
            }
        }

        public override ZaldaFen.HttpHandlers.Businesses.Business.BusinessTemplate EditHandler
        {
            get
            {
                // Carries over Key so the form refers to the same report as this view.
                return new PayslipTotalsPerItemAndEmployeeForm()
                {
                    FileID = FileID,
                    Key = Key
                };
            }
        }

        public override Report2.ViewModel GetViewModel(
          TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee report)
        {
            Report2.ViewModel viewModel = new Report2.ViewModel();
            // Min and Max throw InvalidOperationException when Periods is empty, so the report
            // needs at least one period. The span also covers any gap between periods: periods for
            // months 1 and 3 give a subtitle running from the start of month 1 to the end of month
            // 3.
            DateTime fromDate = report.Periods.Min<TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee.Period, DateTime>(p => p.FromDate);
            DateTime toDate = report.Periods.Max<TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee.Period, DateTime>(p => p.ToDate);
            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, fromDate.ToLocalShortDisplayString(), toDate.ToLocalShortDisplayString());
            ApplicationData.Get(FileID).Single<BaseCurrency>().GetDecimalPlaces();
            for (int index = 0; index < report.Periods.Length; ++index)
            {
                string columnName = report.Periods[index].ColumnName;
                // A blank or whitespace column name falls back to the period's from and to dates
                // joined by a space.
                if (string.IsNullOrWhiteSpace(columnName))
                    columnName = report.Periods[index].FromDate.ToLocalShortDisplayString() + " " + report.Periods[index].ToDate.ToLocalShortDisplayString();
                // Column keys are 1-based, so the first period gives Amount1 and the third gives
                // Amount3. Cells are later added in this same period order, which keeps each cell
                // under its column.
                viewModel.Columns.Add(new Report2.Column()
                {
                    Key = "Amount" + (index + 1L).ToString(),
                    Name = columnName
                });
            }
            // Keeps only employee-linked transactions. The query is deferred, so each of the three
            // passes below runs the filter over the ledger again.
            IEnumerable<GeneralLedgerTransaction> filteredGeneralLedgerTransactions = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).Where<GeneralLedgerTransaction>(x => x.Employee != null);
            // Groups by earnings item and orders the groups by item name. Employees inside a group
            // keep the order in which GroupBy first meets them, because no sort is applied to
            // them.
            foreach (IGrouping<PayslipEarningsItem, GeneralLedgerTransaction> earningsItem in filteredGeneralLedgerTransactions.Where<GeneralLedgerTransaction>(x => x.PayslipEarningsItem != null).GroupBy<GeneralLedgerTransaction, PayslipEarningsItem>(x => x.PayslipEarningsItem).OrderBy<IGrouping<PayslipEarningsItem, GeneralLedgerTransaction>, string>(x => x.Key.Name))
            {
                Report2.GroupRow groupRow = new Report2.GroupRow()
                {
                    Name = earningsItem.Key.Name
                };
                foreach (IGrouping<Employee, GeneralLedgerTransaction> employee in earningsItem.GroupBy<GeneralLedgerTransaction, Employee>(x => x.Employee))
                {
                    Report2.SimpleRow simpleRow = new Report2.SimpleRow()
                    {
                        Name = employee.Key.Name,
                        ExcludeIfZero = true
                    };
                    foreach (TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee.Period period in report.Periods)
                    {
                        // Both ends are inclusive, so a transaction dated within two overlapping
                        // periods counts in both. A transaction outside every period adds to no
                        // cell, but its employee row is still created, with zeros.
                        decimal total = employee.Where<GeneralLedgerTransaction>(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum<GeneralLedgerTransaction>(x => x.BaseAmount);
                        simpleRow.Cells.Add(new Report2.Cell()
                        {
                            Value = total
                        });
                    }
                    groupRow.Rows.Add(simpleRow);
                }
                viewModel.Rows.Add(groupRow);
            }
            // Only a name is given, and no cells are filled in here.
            viewModel.Rows.Add(new Report2.TotalRow()
            {
                Name = Strings.GrossPay
            });
            foreach (IGrouping<PayslipDeductionItem, GeneralLedgerTransaction> deductionItem in filteredGeneralLedgerTransactions.Where<GeneralLedgerTransaction>(x => x.PayslipDeductionItem != null).GroupBy<GeneralLedgerTransaction, PayslipDeductionItem>(x => x.PayslipDeductionItem).OrderBy<IGrouping<PayslipDeductionItem, GeneralLedgerTransaction>, string>(x => x.Key.Name))
            {
                // IsLess is set only on deduction groups, which sets them apart from the earnings
                // groups in the same view model.
                Report2.GroupRow groupRow = new Report2.GroupRow()
                {
                    Name = deductionItem.Key.Name,
                    IsLess = true
                };
                foreach (IGrouping<Employee, GeneralLedgerTransaction> employee in deductionItem.GroupBy<GeneralLedgerTransaction, Employee>(x => x.Employee))
                {
                    Report2.SimpleRow simpleRow = new Report2.SimpleRow()
                    {
                        Name = employee.Key.Name,
                        ExcludeIfZero = true
                    };
                    foreach (TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee.Period period in report.Periods)
                    {
                        decimal total = employee.Where<GeneralLedgerTransaction>(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum<GeneralLedgerTransaction>(x => x.BaseAmount);
                        simpleRow.Cells.Add(new Report2.Cell()
                        {
                            Value = total
                        });
                    }
                    groupRow.Rows.Add(simpleRow);
                }
                viewModel.Rows.Add(groupRow);
            }
            // Net pay follows the deduction groups in the same way that gross pay follows the
            // earnings groups.
            viewModel.Rows.Add(new Report2.TotalRow()
            {
                Name = Strings.NetPay
            });
            // Contribution groups go into this single wrapper rather than straight into
            // viewModel.Rows. The wrapper has CustomTotalText and MakeTotalStandOut set, but no
            // Name.
            Report2.GroupRow totalContributionsGroup = new Report2.GroupRow()
            {
                CustomTotalText = Strings.TotalContributions,
                MakeTotalStandOut = true
            };
            // Unlike the other two passes, this one also requires a profit-and-loss general ledger
            // account, so contribution postings to any other account are left out.
            foreach (IGrouping<PayslipContributionItem, GeneralLedgerTransaction> contributionItem in filteredGeneralLedgerTransactions.Where<GeneralLedgerTransaction>(x => x.PayslipContributionItem != null && x.GeneralLedgerAccount.IsProfitAndLossAccount).GroupBy<GeneralLedgerTransaction, PayslipContributionItem>(x => x.PayslipContributionItem).OrderBy<IGrouping<PayslipContributionItem, GeneralLedgerTransaction>, string>(x => x.Key.Name))
            {
                Report2.GroupRow groupRow = new Report2.GroupRow()
                {
                    Name = contributionItem.Key.Name
                };
                foreach (IGrouping<Employee, GeneralLedgerTransaction> employee in contributionItem.GroupBy<GeneralLedgerTransaction, Employee>(x => x.Employee))
                {
                    Report2.SimpleRow simpleRow = new Report2.SimpleRow()
                    {
                        Name = employee.Key.Name,
                        ExcludeIfZero = true
                    };
                    foreach (TwoAccountsWebdotNet.Model.PayslipTotalsPerItemAndEmployee.Period period in report.Periods)
                    {
                        decimal total = employee.Where<GeneralLedgerTransaction>(x => x.Date >= period.FromDate && x.Date <= period.ToDate).Sum<GeneralLedgerTransaction>(x => x.BaseAmount);
                        simpleRow.Cells.Add(new Report2.Cell()
                        {
                            Value = total
                        });
                    }
                    groupRow.Rows.Add(simpleRow);
                }
                totalContributionsGroup.Rows.Add(groupRow);
            }
            // The wrapper is added even when there are no contribution transactions, in which case
            // it has no rows.
            viewModel.Rows.Add(totalContributionsGroup);
            return viewModel;
        }
    }
}
