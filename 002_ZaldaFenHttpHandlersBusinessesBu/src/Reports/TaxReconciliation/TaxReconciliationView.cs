/*
 * Builds the tax reconciliation report, with one column per period. Each general ledger account
 * that has any tax transaction gets two groups. The first shows the opening balance, payments,
 * receipts and other movements. The second splits new tax liability into tax on sales and tax on
 * purchases. The ledger is costed for inventory first and, on cash basis, converted at every
 * period boundary. Each movement cell carries a TaxReconciliationTransactions handler for the same
 * account, period, basis and category, so the figure can be drilled into.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    [ProtoContract]
    sealed class TaxReconciliationView : Report2<TwoAccountsWebdotNet.Model.TaxReconciliation>
    {
		public override string Name => Strings.TaxReconciliation;

		public override BusinessTemplate ParentHandler => new TaxReconciliationList() { FileID = FileID };
		public override BusinessTemplate EditHandler => new TaxReconciliationForm() { FileID = FileID, Key = Key };

		public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.TaxReconciliation report)
		{
			ViewModel m = new ViewModel();

			
			// The periods can be in any order, because the subtitle runs from the earliest start
			// to the latest end. Min and Max throw if Periods is empty.
			DateTime fromDate = report.Periods.Min(p => p.FromDate);
			DateTime toDate = report.Periods.Max(p => p.ToDate);

			m.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, fromDate.ToLocalShortDisplayString(), toDate.ToLocalShortDisplayString());
			

			// The basis subtitle is set only when the file holds invoices. Without invoices,
			// Subtitle2 stays unset even on cash basis.
			if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
			{
				m.Subtitle2 = Strings.AccrualBasis;
				if (report.AccountingMethod == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Cash)
				{
					m.Subtitle2 = Strings.CashBasis;
				}
			}


			// Each column is headed by its period's end date, and only the first column is bold.
			for (int i = 0; i < report.Periods.Length; i++)
			{
				m.Columns.Add(new Column 
				{ 
					Name = report.Periods[i].ToDate.ToLocalShortDisplayString(),
					NumberStyle = NumberStyle.CurrencyParentheses,
					IsBold = i == 0
				});
			}

			List<DateTime> dates = new List<DateTime>();
			// The conversion dates are the day before each period start plus each period end. A
			// start of DateTime.MinValue is skipped because it cannot step back a day. Consecutive
			// periods give duplicates, for example a period ending the 31st and the next starting
			// the 1st. Distinct removes them.
			dates.AddRange(report.Periods.Select(x => x.FromDate).Where(x => x > DateTime.MinValue).Select(x => x.AddDays(-1)));
			dates.AddRange(report.Periods.Select(x => x.ToDate));
			dates = dates.Distinct().ToList();


			GeneralLedger generalLedger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold();
			if (report.AccountingMethod == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Cash)
			{
				generalLedger = generalLedger
					.AutomaticallyMatchSalesInvoices()
					.ConvertSalesInvoicesToCashBasis2(dates.ToArray())
					.AutomaticallyMatchPurchaseInvoices()
					.ConvertPurchaseInvoicesToCashBasis2(dates.ToArray());
			}


			// Grouping is by account object, so g.Key gives both the row name and the Key that the
			// drill-down handlers use.
			foreach (var g in generalLedger.GroupBy(x => x.GeneralLedgerAccount))
			{
				// Accounts with no tax transaction on any date are left out of the report.
				if (!g.Any(x => x.IsTaxTransaction))
				{
					continue;
				}


				var row = new GroupRow
				{
					Name = g.Key.GetName(),
					CustomTotalText = Strings.Closing_balance
				};


				// opening balances
				var opening = new SimpleRow { Name = Strings.Opening_balance };
				// A period's opening balance sums every line dated before its start, not just
				// lines from the earlier periods shown.
				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = g
						.Where(x => x.Date < report.Periods[i].FromDate)
						.Sum(x => x.BaseAmount);

					opening.Cells.Add(new Cell { Value = value });
				}
				row.Rows.Add(opening);



				// Movement rows count only non-tax lines inside the period, with both ends
				// inclusive. Lines with a payment go here, lines with a receipt go to the next
				// row, and lines with neither go to other movements.
				var paymentsRow = new SimpleRow { Name = Strings.Payments };

				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = g
						.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && !x.IsTaxTransaction && x.Payment != null)
						.Sum(x => x.BaseAmount);

					paymentsRow.Cells.Add(new Cell
					{
						Value = value,
						HttpHandler = new TaxReconciliationTransactions()
						{
							FileID = FileID,
							GeneralLedgerAccount = g.Key.Key,
							From = report.Periods[i].FromDate,
							To = report.Periods[i].ToDate,
							Payments = true,
							AccountingBasis = report.AccountingMethod
						}
					});
				}

				row.Rows.Add(paymentsRow);



				var receiptsRow = new SimpleRow { Name = Strings.Receipts };

				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = g
						.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && !x.IsTaxTransaction && x.Receipt != null)
						.Sum(x => x.BaseAmount);

					receiptsRow.Cells.Add(new Cell
					{
						Value = value,
						HttpHandler = new TaxReconciliationTransactions()
						{
							FileID = FileID,
							GeneralLedgerAccount = g.Key.Key,
							From = report.Periods[i].FromDate,
							To = report.Periods[i].ToDate,
							Receipts = true,
							AccountingBasis = report.AccountingMethod
						}
					});
				}

				row.Rows.Add(receiptsRow);


				// This row takes the non-tax lines that have neither a receipt nor a payment, and
				// its drill-down is flagged as adjustments.
				var otherRow = new SimpleRow { Name = Strings.OtherMovements };
				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = g
						.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && !x.IsTaxTransaction && x.Receipt == null && x.Payment == null)
						.Sum(x => x.BaseAmount);

					otherRow.Cells.Add(new Cell
					{
						Value = value,
						HttpHandler = new TaxReconciliationTransactions()
						{
							FileID = FileID,
							GeneralLedgerAccount = g.Key.Key,
							From = report.Periods[i].FromDate,
							To = report.Periods[i].ToDate,
							Adjustments = true,
							AccountingBasis = report.AccountingMethod
						}
					});
				}

				row.Rows.Add(otherRow);

				m.Rows.Add(row);


				// This second group per account uses the period's tax lines, which the movement
				// rows above leave out, and splits them by IsSale.
				var group = new GroupRow
				{
					Name = Strings.NewTaxLiability,
					CustomTotalText = Strings.Total
				};

				var salesRow = new SimpleRow { Name = Strings.TaxOnSales };
				for (int i = 0; i < report.Periods.Length; i++)
				{
					var value = g
						.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && x.IsTaxTransaction && x.IsSale)
						.Sum(x => x.BaseAmount);

					salesRow.Cells.Add(new Cell
					{
						Value = value,
						HttpHandler = new TaxReconciliationTransactions()
						{
							FileID = FileID,
							GeneralLedgerAccount = g.Key.Key,
							From = report.Periods[i].FromDate,
							To = report.Periods[i].ToDate,
							TaxCollected = true,
							AccountingBasis = report.AccountingMethod
						}
					});
				}
				group.Rows.Add(salesRow);


				var purchasesRow = new SimpleRow { Name = Strings.TaxOnPurchases };
				for (int i = 0; i < report.Periods.Length; i++)
				{
					// Tax lines whose IsSale is false count as tax on purchases.
					var value = g
						.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate && x.IsTaxTransaction && !x.IsSale)
						.Sum(x => x.BaseAmount);

					purchasesRow.Cells.Add(new Cell
					{
						Value = value,
						HttpHandler = new TaxReconciliationTransactions()
						{
							FileID = FileID,
							GeneralLedgerAccount = g.Key.Key,
							From = report.Periods[i].FromDate,
							To = report.Periods[i].ToDate,
							TaxPaid = true,
							AccountingBasis = report.AccountingMethod
						}
					});
				}
				group.Rows.Add(purchasesRow);

				m.Rows.Add(group);
			}



			// A total row is added once, after all account groups.
			m.Rows.Add(new TotalRow());


			return m;
		}
	}
}
