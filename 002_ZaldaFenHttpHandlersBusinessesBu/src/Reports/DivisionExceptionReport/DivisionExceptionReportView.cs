/*
 * Renders the division exception report, showing for each profit-and-loss account the summed base
 * amounts of transactions in the report period that have no division. GetViewModel first totals
 * the ledger into a dictionary keyed by account key. It then walks the chart of accounts'
 * profit-and-loss groups, so rows appear in chart order, and links each amount to the matching
 * transaction list. The parent and edit handlers point to the list and the form for the same file.
 */
using ProtoBuf;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport
{
	[ProtoContract]
	sealed class DivisionExceptionReportView : Report2<TwoAccountsWebdotNet.Model.DivisionExceptionReport>
	{
		public override string Name => Strings.DivisionExceptionReport;

		public override BusinessTemplate ParentHandler =>
			new DivisionExceptionReportList
			{
				FileID = FileID
			};

		public override BusinessTemplate EditHandler =>
			new DivisionExceptionReportForm
			{
				FileID = FileID,
				Key = Key
			};

		public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.DivisionExceptionReport report)
		{
			var model = new Report2.ViewModel();

			model.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString());

			var chartOfAccounts = new ChartOfAccountsModel(FileID);

			// Only accounts with at least one qualifying non-zero transaction get an entry.
			// Amounts that cancel still leave an entry with balance 0, e.g. +50 and -50 give 0.
			var balance =
				(
					from
						x in new GeneralLedger(FileID)
					let
						tran =
							(GeneralLedgerTransaction) x
					where
						tran.BaseAmount != 0 &&
						tran.GeneralLedgerAccount.IsProfitAndLossAccount &&
						tran.Date >= report.FromDate &&
						tran.Date <= report.ToDate &&
						tran.Division is null
					group
						tran by
							tran.GeneralLedgerAccount
					into x
					select new
					{
						x.Key.Key,
						Balance = x.Sum(y => y.BaseAmount)
					}
				).ToDictionary(x => x.Key, x => x.Balance);

			model.Columns.Add(new Report2.Column { Name = Strings.Amount, NumberStyle = Report2.NumberStyle.DebitCredit });

			foreach (var group in chartOfAccounts.ProfitAndLossStatement)
			{
				var groupRow = new Report2.GroupRow { Name = group.Name, HideGroupTotals = true };
				foreach (var account in group.GetAllAccounts())
				{
					// Accounts with no entry in the dictionary get no row.
					if (balance.ContainsKey(account.Key))
					{
						var simpleRow = new Report2.SimpleRow { Name = account.NameWithCode };
						// The drill-down gets the same account and period, so it lists exactly the
						// transactions summed into this cell.
						simpleRow.Cells.Add(new Report2.Cell { Value = balance[account.Key], HttpHandler = new DivisionExceptionReportTransactions { FileID = FileID, GeneralLedgerAccount = account.Key, From = report.FromDate, To = report.ToDate } });
						groupRow.Rows.Add(simpleRow);
					}
				}
				// A group is added even when none of its accounts qualified, leaving it with no
				// rows.
				model.Rows.Add(groupRow);
			}

			model.Rows.Add(new Report2.TotalRow());

			return model;
		}
	}
}
