/*
 * Builds the balance sheet view model from a saved BalanceSheet report. GetViewModel sets the
 * titles and one column per period, prepares the general ledger (converting invoices to cash basis
 * when asked), and computes, for each period, a dictionary of balances keyed by balance sheet
 * account. It then takes the asset, liability and equity groups from the chart of accounts and
 * arranges them by layout. getRow walks the chart tree recursively and reads each account's cells
 * from those dictionaries by period index, so baseBalances must line up one-to-one with
 * report.Periods.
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
using Master = TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
			
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
	[ProtoContract]
	internal sealed class BalanceSheetView : Report2<TwoAccountsWebdotNet.Model.BalanceSheet>
	{
		public override string Name => Strings.BalanceSheet;

		public override BusinessTemplate ParentHandler => new BalanceSheetList() { FileID = FileID };

		public override BusinessTemplate EditHandler => new BalanceSheetForm() { FileID = FileID, Key = Key };

		public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.BalanceSheet report)
		{
			var viewModel = new ViewModel();
		
			if (report.Rounding == Rounding.WholeNumbers)
			{
				viewModel.WholeNumbers = true;
			}

			if (!string.IsNullOrWhiteSpace(report.Title))
			{
				viewModel.Title = report.Title;
			}
			
			// The subtitle uses the first period's date, so report.Periods must hold at least one
			// entry or this line throws.
			viewModel.Subtitle = string.Format(Strings.As_at_XXX, report.Periods[0].Date.ToLocalShortDisplayString());

			// The basis label is only shown when the file holds any sales or purchase invoices; it
			// reads accrual unless the report asks for cash basis.
			if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
			{
				viewModel.Subtitle2 = Strings.AccrualBasis;

				if (report.AccountingMethod == AccountingBasis.CashBasis)
				{
					viewModel.Subtitle2 = Strings.CashBasis;
				}
			}

			for (var i = 0; i < report.Periods.Length; i++)
			{
				// A blank column name falls back to the period's date.
				var columnName = string.IsNullOrWhiteSpace(report.Periods[i].ColumnName) ?
					report.Periods[i].Date.ToLocalShortDisplayString() : 
					report.Periods[i].ColumnName;
				
				// Only the first column, the one for Periods[0], is bold.
				viewModel.Columns.Add(new Column() 
				{ 
					Name = columnName,
					NumberStyle = Report2.NumberStyle.CurrencyParentheses,
					IsBold = i == 0
				});
			}

			// Get the distinct dates.
			var cashBasisDates = report.Periods.Select(x => x.Date).Distinct().ToArray();

			// Set up the chart of accounts model, general ledger and fixed asset register.
			var chartOfAccountsModel = new TwoAccountsWebdotNet.Query.GeneralLedger.ChartOfAccountsModel(FileID);

			// These derived entries are added once, before any period filtering, so every period
			// column sees them.
			var generalLedger = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
				.CalculateInventoryCostOfGoodsSold()
				.DisposeFixedAssets()
				.DisposeIntangibleAssets()
				.CalculateRealizedInvestmentGains();

			if (report.AccountingMethod == AccountingBasis.CashBasis)
			{
				generalLedger = generalLedger
					.AutomaticallyMatchSalesInvoices()
					.AutomaticallyMatchPurchaseInvoices()
					.ConvertSalesInvoicesToCashBasis2(cashBasisDates)
					.ConvertPurchaseInvoicesToCashBasis2(cashBasisDates);
			}

			// Calculate the base balances at this point.
			var baseBalances = new Dictionary<Guid, decimal>[report.Periods.Length];

			for (var i = 0; i < report.Periods.Length; i++)
			{
				var period = report.Periods[i];

				// Revaluation runs per period using that period's date, and only transactions on
				// or before it are kept, so each column shows balances as at the date rather than
				// movements.
				var generalLedgerTransactions = generalLedger
					.RevaluateForeignExchangeAccounts(toDate: period.Date)
					.Where(x => x.Date <= period.Date);

				// With a division set, transactions whose Division is null or different are
				// dropped.
				if (period.Division.HasValue)
				{
					generalLedgerTransactions = generalLedgerTransactions
						.Where(x => x.Division?.Key == period.Division.Value);
				}

				baseBalances[i] = generalLedgerTransactions
					.GroupBy(x => x.BalanceSheetAccount.Key)
					.ToDictionary(x => x.Key, x => x.Sum(y => y.BaseAmount));

				var sum = baseBalances[i].Sum(x => x.Value);

				// Subtracting the total makes the column net to zero: if the filtered balances sum
				// to 250, an entry of -250 is added under the interdivisional loan key.
				if (sum != 0)
				{
					// We need to deal with interdivisional loans
					baseBalances[i].Add(TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan)), -sum);
				}
			}

			// Single throws unless the chart has exactly one group with this key.
			var assetSubgroup = chartOfAccountsModel
				.BalanceSheet
				.Single(x => x.Key == ChartOfAccountGroups.Assets);
			
			var liabilitiesSubgroup = chartOfAccountsModel
				.BalanceSheet
				.Single(x => x.Key == ChartOfAccountGroups.Liabilities);
			
			var equitySubgroup = chartOfAccountsModel
				.BalanceSheet
				.Single(x => x.Key == ChartOfAccountGroups.Equity);

			// The three layout checks are independent; a layout matching none of them adds no
			// rows. Here assets and liabilities share one group totalled as net assets, with
			// equity in a second group.
			if (report.Layout == BalanceSheetLayout.NetAssets) 
			{
				var items = new GroupRow()
				{
					CustomTotalText = Strings.Net_assets,
					MakeTotalStandOut = true
				};

				items.Rows.Add(getRow(assetSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, excludeZeroBalances: report.ExcludeZeroBalances));

				items.Rows.Add(getRow(liabilitiesSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign:true, excludeZeroBalances: report.ExcludeZeroBalances));

				var sum = new GroupRow()
				{
					IsLess = true,
					HideIsLessPrefix = true,
					CustomTotalText = Strings.Total_equity,
					MakeTotalStandOut = true,
				};

				sum.Rows.Add(getRow(equitySubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign:true, excludeZeroBalances: report.ExcludeZeroBalances));

				viewModel.Rows.Add(items);
				viewModel.Rows.Add(sum);
			}

			if (report.Layout == BalanceSheetLayout.EquityInBottomRows)
			{
				var assets = new GroupRow()
				{
					MakeTotalStandOut = true,
					CustomTotalText = Strings.Total_assets,
				};

				assets.Rows.Add(getRow(assetSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, excludeZeroBalances: report.ExcludeZeroBalances));

				var sum = new GroupRow()
				{
					IsLess = true,
					HideIsLessPrefix = true,
					CustomTotalText = Strings.Total_liabilities_and_equity,
					MakeTotalStandOut = true,
				};

				sum.Rows.Add(getRow(liabilitiesSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign: true, excludeZeroBalances: report.ExcludeZeroBalances));

				sum.Rows.Add(getRow(equitySubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign: true, excludeZeroBalances: report.ExcludeZeroBalances));

				viewModel.Rows.Add(assets);
				viewModel.Rows.Add(sum);
			}

			// Same as the previous layout except equity is added before liabilities.
			if (report.Layout == BalanceSheetLayout.LiabilitiesAndEquityInSameSection)
			{
				var assets = new GroupRow()
				{
					MakeTotalStandOut = true,
					CustomTotalText = Strings.Total_assets,
				};

				assets.Rows.Add(getRow(assetSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, excludeZeroBalances: report.ExcludeZeroBalances));

				var sum = new GroupRow()
				{
					IsLess = true,
					HideIsLessPrefix = true,
					CustomTotalText = Strings.Total_liabilities_and_equity,
					MakeTotalStandOut = true,
				};

				sum.Rows.Add(getRow(equitySubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign: true, excludeZeroBalances: report.ExcludeZeroBalances));

				sum.Rows.Add(getRow(liabilitiesSubgroup, report.Periods, baseBalances, report.AccountingMethod,
					report.AccountCodes, report.GroupsToCollapse, reverseSign: true, excludeZeroBalances: report.ExcludeZeroBalances));

				viewModel.Rows.Add(assets);
				viewModel.Rows.Add(sum);
			}

			viewModel.Footer = report.Footer;

			return viewModel;
		}

		/// <summary>
		/// Returns a SimpleRow for an account, a GroupRow for a group, or null for a suspense
		/// account whose cells are all zero.
		/// </summary>
		private BaseRow getRow(
			ChartOfAccountsModel.Item item, 
			TwoAccountsWebdotNet.Model.BalanceSheet.Period[] periods,
			Dictionary<Guid, decimal>[] baseBalances,
			AccountingBasis accountingBasis,
			bool showAccountCodes,
			Guid[] groupsToCollapse,
			bool reverseSign = false,
			bool excludeZeroBalances = false)
		{
			if (item is ChartOfAccountsModel.Account account)
			{
				// Inactive accounts are hidden when zero even if the report does not ask to
				// exclude zero balances.
				var simpleRow = new SimpleRow() 
				{ 
					Name = showAccountCodes ? account.NameWithCode : account.Name,
					ExcludeIfZero = account.Inactive || excludeZeroBalances
				};

				for (var i = 0; i < periods.Length; i++)
				{
					// An account with no transactions up to that date has no key, so baseBalance
					// stays at 0.
					baseBalances[i].TryGetValue(account.Key, out var baseBalance);

					// Each cell drills into a transaction list filtered by the same account,
					// basis, date and division, so the list matches the figure.
					var handler = new BalanceSheetTransactions()
					{ 
						FileID = FileID,
						BalanceSheetAccount = item.Key,
						CashBasis = accountingBasis == AccountingBasis.CashBasis,
						To = periods[i].Date,
						Division = periods[i].Division
					};

					// The interdivisional loan figure is a computed balancing entry with no
					// transactions, so its cells get no link.
					if (item.Key == TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetInterdivisionalLoan)))
					{
						handler = null;
					}

					simpleRow.Cells.Add(new Cell() 
					{ 
						Value = baseBalance, 
						HttpHandler = handler
					});
				}

				// The suspense row is dropped only when every cell is zero; cells of 0 and 12
				// would keep it.
				if (account.Key == Master.AccountKeys.Suspense)
				{
					if (simpleRow.Cells.All(x => x.Value == 0))
					{
						return null;
					};
				}

				return simpleRow;
			}

			if (item is ChartOfAccountsModel.Group group)
			{
				// This is super annoying but we need it for the net assets layout.
				var isLiabilities = item.Key == ChartOfAccountGroups.Liabilities;

				var groupRow = new GroupRow() 
				{
					Name = group.Name,
					IsLess = isLiabilities,
					HideIsLessPrefix = true,
				};
				
				// A null groupsToCollapse means no group is collapsed, and only collapsed groups
				// get their Key set.
				if (groupsToCollapse != null && groupsToCollapse.Contains(group.Key))
				{
					groupRow.Key = group.Key;
					groupRow.Collapse = true;
				}

				foreach (var child in group.Items)
				{
					var row = getRow(child, periods, baseBalances, accountingBasis, showAccountCodes, groupsToCollapse, 
						reverseSign, excludeZeroBalances);

					// Children that return null, such as an empty suspense account, are left out
					// of the group.
					if (row != null)
					{
						groupRow.Rows.Add(row);
					}
				}

				return groupRow;
			}

			// Any chart item that is neither an account nor a group ends here.
			throw new Exception();
		}
	}
}
