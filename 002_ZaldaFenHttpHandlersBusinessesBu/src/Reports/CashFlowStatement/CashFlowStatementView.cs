/*
 * Builds the display model for a saved cash flow statement, with one currency column for each
 * report period. GetViewModel loads the business's general ledger and runs a different chain of
 * ledger calls for the direct and the indirect method. It then emits three category groups in a
 * fixed order, operating, investing and financing, whose rows hold one account or one named
 * account group, with cells that link to drill-down handlers for that period. Under the indirect
 * method the operating group is built instead from net profit or loss, adjustments, and changes in
 * working capital. Cash at the beginning, an optional foreign exchange gain row and total rows
 * close the report.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement
{
	/// <summary>
	/// The protobuf-net contract attribute lets instances of this handler be serialized.
	/// </summary>
	[ProtoContract]
	sealed class CashFlowStatementView : Report2<Model.CashFlowStatement>
	{
		public override string Name
		{
			get
			{
				return Strings.CashFlowStatement;
			}
		}

        /// <summary>
        /// Both navigation targets carry the current FileID; the edit form also gets this report's
        /// Key so it opens the same saved report.
        /// </summary>
        public override BusinessTemplate ParentHandler => new CashFlowStatementList { FileID = FileID };

		public override BusinessTemplate EditHandler => new CashFlowStatementForm { FileID = FileID, Key = Key };

		/// <summary>
		/// Every SimpleRow built here gets exactly one cell per entry in report.Periods, added in
		/// period order, so cell index i lines up with column i throughout.
		/// </summary>
		public override ViewModel GetViewModel(Model.CashFlowStatement report)
		{
			ViewModel output = new ViewModel();
			// Min and Max throw InvalidOperationException when Periods is empty, so at least one
			// period is required. The subtitle spans the earliest start to the latest end even if
			// periods overlap or are listed out of order.
			var from = report.Periods.Min(p => p.FromDate);
			var to = report.Periods.Max(p => p.ToDate);
			output.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, from.ToLocalShortDisplayString(), to.ToLocalShortDisplayString());
			output.Subtitle2 = Strings.GetPropertyValue(report.Method.ToString());
			output.WholeNumbers = report.RoundDecimals;

			for (int i = 0; i < report.Periods.Length; i++)
			{
				// By default a column is headed by its period's end date; a non-blank ColumnName
				// replaces it.
				var columnName = report.Periods[i].ToDate.ToLocalShortDisplayString();
				if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
				{
					columnName = report.Periods[i].ColumnName;
				}

				// Only the first period's column is bold.
				output.Columns.Add(new Column
				{
					Name = columnName,
					NumberStyle = NumberStyle.CurrencyParentheses,
					IsBold = i == 0
				});
			}

			// Cutoff days for the direct method: the day before each period start plus each period
			// end, de-duplicated. For Jan 1–Jan 31 and Feb 1–Feb 28 this gives Dec 31, Jan 31
			// (twice, kept once) and Feb 28.
			var days = new List<DateTime>();
			// Starts equal to DateTime.MinValue are skipped because AddDays(-1) on that value
			// would throw ArgumentOutOfRangeException.
			days.AddRange(report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Select(x => x.AddDays(-1)));
			days.AddRange(report.Periods.Select(x => x.ToDate));
			days = days.Distinct().ToList();

			var generalLedger = new GeneralLedger(FileID);

			// Only this branch passes the cutoff days, to both cash-basis conversion calls; the
			// indirect branch uses a different chain and never reads them.
			if (report.Method == CashFlowStatementMethod.DirectMethod)
			{
				generalLedger = generalLedger.AutomaticallyMatchSalesInvoices(null).AutomaticallyMatchPurchaseInvoices(null).ConvertSalesInvoicesToCashBasis2(days.ToArray()).ConvertPurchaseInvoicesToCashBasis2(days.ToArray());
			}
			else
			{
				generalLedger = generalLedger.CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains();
			}

			// Accounts come from the transformed ledger revalued with no date limits, so any
			// account with an entry in any period is included, not only those in the requested
			// periods.
			var generalLedgerAccounts = generalLedger.RevaluateForeignExchangeAccounts(null, DateTime.MaxValue).Select(x => x.GeneralLedgerAccount).Distinct().ToList();

            var categories = new[]
			{
				CashFlowStatementCategory.OperatingActivities,
				CashFlowStatementCategory.InvestingActivities,
				CashFlowStatementCategory.FinancingActivities,
			};

			for (int c = 0; c < categories.Length; c++)
			{
				var category = categories[c];

				var group = new GroupRow
				{
					Name = Strings.GetPropertyValue(category.ToString()),
					CustomTotalText = Strings.Total
				};

				// Each of the three listed categories replaces the generic Strings.Total set
				// above.
				switch (category)
				{
					case CashFlowStatementCategory.OperatingActivities:
						group.CustomTotalText = Strings.CashFlowsFromUsedInOperatingActivities;
						break;
					case CashFlowStatementCategory.InvestingActivities:
						group.CustomTotalText = Strings.CashFlowsFromUsedInInvestingActivities;
						break;
					case CashFlowStatementCategory.FinancingActivities:
						group.CustomTotalText = Strings.CashFlowsFromUsedInFinancingActivities;
						break;
				}

				if (report.Method == CashFlowStatementMethod.IndirectMethod && category == CashFlowStatementCategory.OperatingActivities)
				{
					// transactions[i] holds period i's revalued entries, both ends inclusive; each
					// period revalues with its own date range.
					var transactions = report.Periods.Select(x => generalLedger.RevaluateForeignExchangeAccounts(x.FromDate, x.ToDate).Where(y => y.Date >= x.FromDate && y.Date <= x.ToDate).ToArray()).ToArray();

					var netProfitLossRow = new SimpleRow
					{
						Name = Strings.Net_profit_loss
					};

					foreach (var transaction in transactions)
					{
						// The sign is flipped. For example, profit and loss entries of -500 and
						// 200 sum to -300, shown as 300.
						var amount = transaction.Where(x => x.GeneralLedgerAccount.IsProfitAndLossAccount).Sum(x => x.BaseAmount) * -1;
						netProfitLossRow.Cells.Add(new Cell
						{
							Value = amount
						});
					}

					group.Rows.Add(netProfitLossRow);

					var adjustmentsToNetProfitLossGroupRow = new GroupRow
					{
						Name = Strings.AdjustmentsToReconcileNetProfitLossToNetCashFromOperatingActivities,
						HideGroupTotals = true
					};

					// GroupBy puts every account without a matching named group under a null key.
					// OrderByDescending on the bool puts true first, so named-group rows come
					// before the ungrouped accounts.
					foreach (var accountGroup in generalLedgerAccounts
                        .Where(x => x.IsProfitAndLossAccount)
                        .GroupBy(x => ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(x.GetCashFlowStatementGroup()))
                        .OrderByDescending(x => x.Key != null))
					{
						if (accountGroup.Key != null)
						{
							// Account keys of the group, used to test membership of each entry.
							var groupAccounts = new HashSet<Guid>(accountGroup.Select(x => x.Key));

							var row = new SimpleRow
							{
								Name = accountGroup.Key.GetName(),
								ExcludeIfZero = report.ExcludeZeroBalances
							};

							for (int i = 0; i < report.Periods.Length; i++)
							{
								// Entries that are indirect-method transactions on
								// operating-category accounts are left out; the amount keeps its
								// ledger sign. Sum runs at once, so the loop variable i is read
								// while still current.
								var amount = transactions[i].Where(x => groupAccounts.Contains(x.GeneralLedgerAccount.Key)).Where(x => x.GeneralLedgerAccount.CashFlowStatementCategory != CashFlowStatementCategory.OperatingActivities || !x.IsCashFlowStatementIndirectMethodTransaction).Sum(x => x.BaseAmount);

								row.Cells.Add(new Cell
								{
									Value = amount,
									HttpHandler = new CashFlowStatementAdjustmentTransactions2 { FileID = FileID, CashFlowStatementGroup = accountGroup.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
								});
							}

							adjustmentsToNetProfitLossGroupRow.Rows.Add(row);
						}
						else
						{
							foreach (var account in accountGroup.OrderBy(x => x.GetName()))
							{
								// A row is hidden when zero if the report asks for it; otherwise
								// only when the account is inactive.
								var excludeIfZero = report.ExcludeZeroBalances;
								if (!excludeIfZero)
								{
									if (account is ProfitAndLossStatementAccount pl)
									{
										excludeIfZero = pl.Inactive;
									}

									if (account is BalanceSheetAccount bs)
									{
										excludeIfZero = bs.Inactive;
									}
								}

								var row = new SimpleRow
								{
									Name = account.GetName(),
									ExcludeIfZero = excludeIfZero
								};

								for (int i = 0; i < report.Periods.Length; i++)
								{
									// The same filter as the grouped row, applied to this single
									// account.
									var amount = transactions[i].Where(x => x.GeneralLedgerAccount.Key == account.Key).Where(x => x.GeneralLedgerAccount.CashFlowStatementCategory != CashFlowStatementCategory.OperatingActivities || !x.IsCashFlowStatementIndirectMethodTransaction).Sum(x => x.BaseAmount);

									row.Cells.Add(new Cell
									{
										Value = amount,
										HttpHandler = new CashFlowStatementAdjustmentTransactions { FileID = FileID, Account = account.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
									});
								}

								adjustmentsToNetProfitLossGroupRow.Rows.Add(row);
							}
						}

					}

					group.Rows.Add(adjustmentsToNetProfitLossGroupRow);

					var workingCapitalGroupRow = new GroupRow
					{
						Name = Strings.ChangesInWorkingCapital,
						HideGroupTotals = true
					};

					// Working capital covers operating-category accounts that are not profit and
					// loss accounts.
					foreach (var accountGroup in generalLedgerAccounts
                        .Where(x => x.CashFlowStatementCategory == category)
                        .Where(x => !x.IsProfitAndLossAccount)
                        .GroupBy(x => ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(x.GetCashFlowStatementGroup()))
                        .OrderByDescending(x => x.Key != null))
					{
						if (accountGroup.Key != null)
						{
							var groupAccounts = new HashSet<Guid>(accountGroup.Select(x => x.Key));

							var row = new SimpleRow
							{
								Name = accountGroup.Key.GetName(),
								ExcludeIfZero = report.ExcludeZeroBalances
							};

							for (int i = 0; i < report.Periods.Length; i++)
							{
								// Only indirect-method transactions count, with the sign flipped:
								// entries of 400 and -100 give -300.
								var amount = transactions[i].ToArray().Where(x => groupAccounts.Contains(x.GeneralLedgerAccount.Key)).Where(x => x.IsCashFlowStatementIndirectMethodTransaction).Sum(x => x.BaseAmount) * -1;

								row.Cells.Add(new Cell
								{
									Value = amount,
									HttpHandler = new CashFlowStatementWorkingCapitalTransactions2 { FileID = FileID, CashFlowStatementGroup = accountGroup.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
								});
							}

							workingCapitalGroupRow.Rows.Add(row);
						}
						else
						{
							foreach (var account in accountGroup.OrderBy(x => x.GetName()))
							{
								// In this per-account branch, cash at bank accounts are skipped
								// and get no row.
								if (!account.IsCashAtBank)
								{
									var excludeIfZero = report.ExcludeZeroBalances;
									if (!excludeIfZero)
									{
										if (account is ProfitAndLossStatementAccount pl)
										{
											excludeIfZero = pl.Inactive;
										}

										if (account is BalanceSheetAccount bs)
										{
											excludeIfZero = bs.Inactive;
										}
									}

									var row = new SimpleRow
									{
										Name = account.GetName(),
										ExcludeIfZero = excludeIfZero
									};

									for (int i = 0; i < report.Periods.Length; i++)
									{
										var amount = transactions[i].ToArray().Where(x => x.GeneralLedgerAccount.Key == account.Key).Where(x => x.IsCashFlowStatementIndirectMethodTransaction).Sum(x => x.BaseAmount) * -1;

										row.Cells.Add(new Cell
										{
											Value = amount,
											HttpHandler = new CashFlowStatementWorkingCapitalTransactions { FileID = FileID, Account = account.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
										});
									}

									workingCapitalGroupRow.Rows.Add(row);
								}
							}
						}
					}

					group.Rows.Add(workingCapitalGroupRow);
				}
				else
				{
					// Reached for all three categories under the direct method, and for investing
					// and financing under the indirect method. Amounts come from the transformed
					// ledger itself, not revalued, filtered to the period with both ends
					// inclusive.
					foreach (var accountGroup in generalLedgerAccounts.Where(x => x.CashFlowStatementCategory == category).GroupBy(x => ApplicationData.Get(FileID).SingleOrDefault<NamedObject>(x.GetCashFlowStatementGroup())).OrderByDescending(x => x.Key != null))
					{
						if (accountGroup.Key != null)
						{
							var groupAccounts = new HashSet<Guid>(accountGroup.Select(x => x.Key));

							var row = new SimpleRow
							{
								Name = accountGroup.Key.GetName(),
								ExcludeIfZero = report.ExcludeZeroBalances
							};

							for (int i = 0; i < report.Periods.Length; i++)
							{
								if (report.Method == CashFlowStatementMethod.DirectMethod)
								{
									// Only entries flagged as direct-method transactions count,
									// with the sign flipped.
									var amount = generalLedger.Where(x => groupAccounts.Contains(x.GeneralLedgerAccount.Key)).Where(x => x.IsCashFlowStatementDirectMethodTransaction).Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1;

									row.Cells.Add(new Cell
									{
										Value = amount,
										HttpHandler = new CashFlowStatementDirectMethodTransactions2 { FileID = FileID, CashFlowStatementGroup = accountGroup.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
									});
								}
								else
								{
									// The indirect counterpart counts only entries flagged as
									// indirect-method transactions, with the sign flipped.
									var amount = generalLedger.Where(x => groupAccounts.Contains(x.GeneralLedgerAccount.Key)).Where(x => x.IsCashFlowStatementIndirectMethodTransaction).Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1;

									row.Cells.Add(new Cell
									{
										Value = amount,
										HttpHandler = new CashFlowStatementIndirectMethodTransactions2 { FileID = FileID, CashFlowStatementGroup = accountGroup.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
									});
								}
							}

							group.Rows.Add(row);
						}
						else
						{
							// Ungrouped accounts get one row each, sorted by name, using the same
							// zero-exclusion rule as above.
							foreach (var account in accountGroup.OrderBy(x => x.GetName()))
							{
								if (!account.IsCashAtBank)
								{
									var excludeIfZero = report.ExcludeZeroBalances;
									if (!excludeIfZero)
									{
										if (account is ProfitAndLossStatementAccount pl)
										{
											excludeIfZero = pl.Inactive;
										}

										if (account is BalanceSheetAccount bs)
										{
											excludeIfZero = bs.Inactive;
										}

									}
									var row = new SimpleRow
									{
										Name = account.GetName(),
										ExcludeIfZero = excludeIfZero
									};

									for (int i = 0; i < report.Periods.Length; i++)
									{
										if (report.Method == CashFlowStatementMethod.DirectMethod)
										{
											var amount = generalLedger.Where(x => x.GeneralLedgerAccount.Key == account.Key).Where(x => x.IsCashFlowStatementDirectMethodTransaction).Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1;

											row.Cells.Add(new Cell
											{
												Value = amount,
												HttpHandler = new CashFlowStatementDirectMethodTransactions { FileID = FileID, Account = account.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
											});
										}
										else
										{
											var amount = generalLedger.Where(x => x.GeneralLedgerAccount.Key == account.Key).Where(x => x.IsCashFlowStatementIndirectMethodTransaction).Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.BaseAmount) * -1;

											row.Cells.Add(new Cell
											{
												Value = amount,
												HttpHandler = new CashFlowStatementIndirectMethodTransactions { FileID = FileID, Account = account.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate }
											});
										}
									}

									group.Rows.Add(row);
								}
							}
						}
					}
				}

				// The group is added after its rows are complete, so groups appear in the fixed
				// category order.
				output.Rows.Add(group);
			}

			// The total rows carry no cells of their own.
			output.Rows.Add(new TotalRow
			{
				Name = Strings.NetIncreaseOrDecreaseInCashHeld
			});

			var cashRow = new SimpleRow
			{
				Name = Strings.CashAtTheBeginningOfThePeriod
			};

			var foreignExchangeGainRow = new SimpleRow
			{
				Name = Strings.ForeignExchangeGain
			};

			for (int i = 0; i < report.Periods.Length; i++)
			{
				// A fresh ledger is used, untouched by the conversion chains above and revalued
				// for this period only. It keeps only accounts whose category is none of the
				// three, which is the opposite of the accounts used in the groups.
				var transactions = new GeneralLedger(FileID).RevaluateForeignExchangeAccounts(report.Periods[i].FromDate, report.Periods[i].ToDate).GroupBy(x => x.GeneralLedgerAccount).Where(x => x.Key.CashFlowStatementCategory != CashFlowStatementCategory.OperatingActivities).Where(x => x.Key.CashFlowStatementCategory != CashFlowStatementCategory.FinancingActivities).Where(x => x.Key.CashFlowStatementCategory != CashFlowStatementCategory.InvestingActivities).SelectMany(x => x).ToArray();

				// The opening balance is the sum of all kept entries dated before the period
				// start.
				var cashAtTheBeginningOfThePeriod = transactions.Where(x => x.Date < report.Periods[i].FromDate).Sum(x => x.BaseAmount);
				// The gain is the sum of kept entries dated exactly on the period end that have no
				// Transaction attached.
				var foreignExchangeGain = transactions.Where(x => x.Date == report.Periods[i].ToDate && x.Transaction == null).Sum(x => x.BaseAmount);

				cashRow.Cells.Add(new Cell
				{
					Value = cashAtTheBeginningOfThePeriod,
				});

				foreignExchangeGainRow.Cells.Add(new Cell
				{
					Value = foreignExchangeGain,
				});
			}

			output.Rows.Add(cashRow);

			// The gain row is shown only when at least one period has a non-zero value.
			if (foreignExchangeGainRow.Cells.Any(x => x.Value.HasValue && x.Value.Value != 0M))
			{
				output.Rows.Add(foreignExchangeGainRow);
			}

			output.Rows.Add(new TotalRow
			{
				Name = Strings.CashAtTheEndOfThePeriod
			});

			// The report's footer text is passed through unchanged.
			output.Footer = report.Footer;
			return output;
		}
	}
}
