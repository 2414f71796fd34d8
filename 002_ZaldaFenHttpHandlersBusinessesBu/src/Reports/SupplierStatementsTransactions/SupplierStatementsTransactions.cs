/*
 * Lists, for each supplier with accounts payable activity in a stored reporting period, the period
 * bounds, how many ledger entries fall inside it and the supplier's balance at its end. The period
 * and theme come from the file's single SupplierStatementsTransactions object, which the Set
 * period button edits through a form keyed by that type's guid. Each row opens a statement view
 * that carries the same period and theme.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsTransactions
{
	using SupplierStatementsTransactions = TwoAccountsWebdotNet.Model.SupplierStatementsTransactions;

	[ProtoContract]
	sealed class SupplierStatementsTransactionsForm : NakedVueForm<SupplierStatementsTransactions>
	{
	}

	[ProtoContract]
	sealed class SupplierStatementsTransactionsList : Table
	{
		internal override string GetTitle()
		{
			return Strings.SupplierStatementsTransactions;
		}

		protected override Column[] GetColumns()
		{
			return new Column[]
			{
				new Column("from")
				{
					Name = Strings.FromDate,
					Type = typeof(DateTime),
				},

				new Column("to")
				{
					Name = Strings.ToDate,
					Type = typeof(DateTime),
				},

				new Column("code")
				{
					Name = Strings.Code,
					IsOptional = true,
					Type = typeof(int),
				},

				new Column("supplier")
				{
					Name = Strings.Supplier,
					Type = typeof(string),
				},

				new Column("transactions")
				{
					Name = Strings.Transactions,
					Type = typeof(int),
				},

				new Column("balance")
				{
					Name = Strings.Balance,
					Type = typeof(decimal),
					IsBold = true,
				},
			};
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton
				{
					Name = Strings.SetPeriod,
					HttpHandler = new SupplierStatementsTransactionsForm
					{
						FileID = FileID,
						Key = Model.Object.GetGuidByType(typeof(SupplierStatementsTransactions)),
					}
				},
			};
		}

		protected override IEnumerable<Row> GetRows()
		{
			var from = ApplicationData.Get(FileID).Single<SupplierStatementsTransactions>().FromDate;
			var to = ApplicationData.Get(FileID).Single<SupplierStatementsTransactions>().GetToDate();

			var theme = ApplicationData.Get(FileID).Single<SupplierStatementsTransactions>().Theme;

			// The ledger is bounded only by the end date, so each group holds the supplier's full
			// history and the sum below is a closing balance; suppliers with no entry on or after
			// the start are then dropped, even if their balance is nonzero.
			return new GeneralLedger(FileID)
				.Where(x => x.Date <= to && x.GeneralLedgerAccount.IsAccountsPayable && x.Supplier != null)
				.GroupBy(x => x.Supplier)
				.Where(x => x.Any(y => y.Date >= from))
				.OrderBy(x => x.Key.NameWithCode)
				.Select(x =>
				{
					var row = new Row();

					row.View = new SupplierStatementsTransactionsView
					{
						FileID = FileID,
						Key = x.Key.Key,
						From = from,
						To = to,
						Theme = theme
					};

					// Cells must stay in the same order as the columns returned by GetColumns.
					row.Cells = new Cell[]
					{
						new Cell
						{
							Value = from,
						},

						new Cell
						{
							Value = to,
						},
	
						new Cell
						{
							Value = x.Key.Code,
						},

						new Cell
						{
							Value = x.Key.Name,
						},

						new Cell
						{
							Value = x.Count(y => y.Date >= from),
						},

						new Cell
						{
							Value = new CurrencyAmount(x.Sum(y => y.AccountAmount) * -1, x.First().AccountCurrency, false),
						}
					};

					// The balance negates the summed amounts so a credit on payables shows
					// positive, e.g. entries of -500 and +200 sum to -300 and display as 300; the
					// currency is taken from the group's first entry.
					return row;
				})
				.ToArray();
		}
	}
}
