/*
 * Builds a cash summary for one bank or cash account across the report's periods. The report gets
 * one column per period. Receipts and payments are grouped by their non-bank ledger account into
 * Inflows and Outflows rows, and each cell links to the matching transactions. Then come the
 * opening cash balance, optional inter-account-transfer and journal-entry rows, and total rows for
 * the net change and closing cash.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Globalization = TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BankAccountSummary
{
	[ProtoContract]
	sealed class BankAccountSummaryView : Report2<Model.BankAccountSummary>
	{
		public override string Name => Globalization.Strings.BankAccountSummary;
		public override BusinessTemplate ParentHandler => new BankAccountSummaryList { FileID = FileID };
		public override BusinessTemplate EditHandler => new BankAccountSummaryForm { FileID = FileID, Key = Key };
		public override ViewModel GetViewModel(Model.BankAccountSummary report)
		{
			ViewModel result = new();

			// The subtitle always uses the first period. When no bank account is set, or it cannot
			// be found, only this subtitle is returned.
			result.Subtitle = string.Format(Globalization.Strings.For_the_period_from_XXX_to_XXX, report.Periods?[0].FromDate.ToLocalShortDisplayString(), report.Periods?[0].ToDate.ToLocalShortDisplayString());

			if (!report.BankAccount.HasValue) return result;

			var bankAccount = ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(report.BankAccount.Value);

			if (bankAccount is null) return result;

			result.Subtitle2 = bankAccount.NameWithCode;

			for (int i = 0; i < report.Periods.Length; i++)
			{
				string name = report.Periods[i].ToDate.ToLocalShortDisplayString();

				// One column per period, headed by its end date. Only the first column is bold.
				result.Columns.Add(new Column { Name = name, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0 });
			}

			// These are the counterpart lines of receipts and payments posted through this bank
			// account. The cash-at-bank side is excluded, so each group stands for one income,
			// expense or balance sheet account.
			var accounts = new GeneralLedger(FileID)
				.Where(x => !x.GeneralLedgerAccount.IsCashAtBank && (x.Transaction is Receipt || x.Transaction is Payment) && x.BankAccount == bankAccount)
				.GroupBy(x => x.GeneralLedgerAccount);

			// Pass 0 builds Inflows and pass 1 builds Outflows, which is marked IsLess. Both
			// passes walk every account.
			for (int i = 0; i < 2; i++)
			{
				string groupName = i == 0 ? Globalization.Strings.Inflows : Globalization.Strings.Outflows;

				var group = new GroupRow { Name = groupName, IsLess = i == 1 };

				foreach (var account in accounts.OrderBy(x => report.AccountCodes ? x.Key.GetCodeAndName() : x.Key.GetName()))
				{
					// A row may be hidden when zero if the report asks for that. Otherwise it may
					// be hidden when its account is inactive.
					bool excludeIfZero = report.ExcludeZeroBalances;

					if (!excludeIfZero)
					{
						if (account.Key is ProfitAndLossStatementAccount profitAndLossStatementAccount) excludeIfZero = profitAndLossStatementAccount.Inactive;
						if (account.Key is BalanceSheetAccount balanceSheetAccount) excludeIfZero = balanceSheetAccount.Inactive;
					}

					var row = new SimpleRow { Name = report.AccountCodes ? account.Key.GetCodeAndName() : account.Key.GetName(), ExcludeIfZero = excludeIfZero };

					for (int a = 0; a < report.Periods.Length; a++)
					{
						var transactions = account.Where(x => x.Date >= report.Periods[a].FromDate && x.Date <= report.Periods[a].ToDate).ToArray();

						decimal? value = null;

						// Inflows take the negative amounts and flip their sign. For example, -100
						// and -50 become 150. Outflows take the positive amounts and flip them, so
						// 80 becomes -80. An account with no matching lines gets 0, not null.
						if (i == 0) value = transactions.Where(x => x.TransactionAmount < 0).Sum(x => x.TransactionAmount) * -1;
						if (i == 1) value = transactions.Where(x => x.TransactionAmount > 0).Sum(x => x.TransactionAmount) * -1;

						// The drill-down is limited to this account, bank and period. Debits or
						// Credits is set to match the group.
						row.Cells.Add(new Cell
						{
							Value = value,
							HttpHandler = new BankAccountSummaryTransactions
							{
								FileID = FileID,
								GeneralLedgerAccount = account.Key.Key,
								BankAccount = report.BankAccount.Value,
								From = report.Periods[a].FromDate,
								To = report.Periods[a].ToDate,
								Debits = i == 0,
								Credits = i == 1
							}
						});
					}
					group.Rows.Add(row);
				}

				result.Rows.Add(group);
			}

			// The net-change total is added with only a name and no cells.
			result.Rows.Add(new TotalRow { Name = Globalization.Strings.NetIncreaseOrDecreaseInCashHeld });

			var openingCash = new SimpleRow { Name = Globalization.Strings.CashAtTheBeginningOfThePeriod };

			for (int i = 0; i < report.Periods.Length; i++)
			{
				// Opening cash is the sum of this bank's cash-at-bank lines dated strictly before
				// the period starts.
				var value = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.BankAccount.Key == report.BankAccount.Value && x.Date < report.Periods[i].FromDate).Sum(x => x.AccountAmount);

				openingCash.Cells.Add(new Cell { Value = value });
			}

			result.Rows.Add(openingCash);

			// The transfers row appears only if this bank has any inter-account transfers at all,
			// on any date. Each period then sums the amounts dated within it, inclusive of both
			// ends.
			var interAccountTransfers = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.Transaction is InterAccountTransfer && x.BankAccount == bankAccount).ToArray();

			if (interAccountTransfers.Any())
			{
				var interAccountTransfersRow = new SimpleRow { Name = Globalization.Strings.InterAccountTransfers };

				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = interAccountTransfers.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.AccountAmount);

					interAccountTransfersRow.Cells.Add(new Cell { Value = value });
				}

				result.Rows.Add(interAccountTransfersRow);
			}

			// Journal entries that touch this bank's cash line get their own row, under the same
			// rule as transfers.
			var journalEntries = new GeneralLedger(FileID).Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.Transaction is JournalEntry && x.BankAccount == bankAccount).ToArray();

			if (journalEntries.Any())
			{
				var journalEntriesRow = new SimpleRow { Name = Globalization.Strings.JournalEntries };

				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = journalEntries.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.AccountAmount);

					journalEntriesRow.Cells.Add(new Cell { Value = value });
				}

				result.Rows.Add(journalEntriesRow);
			}

			// The closing-cash total is added with only a name and no cells.
			result.Rows.Add(new TotalRow { Name = Globalization.Strings.CashAtTheEndOfThePeriod });

			return result;
		}
	}
}
