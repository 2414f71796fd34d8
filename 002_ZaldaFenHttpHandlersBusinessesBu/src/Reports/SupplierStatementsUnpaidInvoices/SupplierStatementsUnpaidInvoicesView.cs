/*
 * Builds an unpaid invoices statement for one supplier as of Date. Purchase invoices issued up to
 * Date are matched against that supplier's accounts payable ledger entries dated up to Date,
 * giving each invoice an original amount and an outstanding balance. Invoices with nothing
 * outstanding are removed, the rest become table rows in issue date order with their overdue days,
 * and the outstanding balances are then split into aging totals by due date. The view has no
 * attachments, offers copying to payments, and uses Guid.Empty when no theme is set.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using TwoAccountsWebdotNet;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices
{
	[ProtoContract]
	sealed class SupplierStatementsUnpaidInvoicesView : View<Supplier>
	{
		[ProtoMember(1)]
		public DateTime Date;

		[ProtoMember(2)]
		public Guid? Theme;

		protected override bool CanHaveAttachments()
		{
			return false;
		}

		protected override Guid GetTheme()
		{
			return Theme
				?? Guid.Empty;
		}

		protected override CopyToOptions GetCopyToOptions()
		{
			return new CopyToOptions
			{
				Payments = true,
			};
		}

		protected override ViewData GetViewData(Supplier o)
		{
			var data = new ViewData();

			data.title = Strings.SupplierStatementsUnpaidInvoices;

			data.fields.Add(new ViewData.Field
			{
				label = Strings.Date,
				text = Date.ToLocalShortDisplayString(),
			});

			data.recipient.code = o.Code;
			data.recipient.name = o.Name;
			data.recipient.address = o.Address;
			data.recipient.email = o.Email;

			var currency = o.Currency;

			var purchaseInvoices = ApplicationData.Get(FileID)
				.OfType<PurchaseInvoice>()
				.Where(x => x.Supplier == Key
					   && x.IssueDate <= Date)
				.ToList();

			// Only entries that carry a PurchaseInvoice after AutomaticallyMatchPurchaseInvoices
			// are kept, so every amount below can be tied to an invoice.
			var transactions = new GeneralLedger(FileID)
				.AutomaticallyMatchPurchaseInvoices(Key)
				.Where(x => x.Date <= Date)
				.Where(x => x.GeneralLedgerAccount.IsAccountsPayable
					   && x.Supplier?.Key == Key
					   && x.PurchaseInvoice != null)
				.ToArray();

			// The invoice's own balancing entry, negated, gives its original total; ToDictionary
			// needs at most one such entry per invoice.
			var purchaseInvoiceBalancesUsingCredits = transactions
				.Where(x => x.Transaction is PurchaseInvoice && x.IsBalancing)
				.ToDictionary(x => x.PurchaseInvoice, x => x.AccountAmount * -1);

			// Summing all entries per invoice gives what is still owed, e.g. an invoice posted as
			// -1000 with a +400 payment sums to -600 and becomes 600.
			var purchaseInvoiceBalances = transactions
				.GroupBy(x => x.PurchaseInvoice)
				.ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount) * -1);

			// Aging cutoffs counted back from the statement date, used by the totals below.
			var date = Date;
			var date30 = date.AddDays(-30);
			var date60 = date.AddDays(-60);
			var date90 = date.AddDays(-90);

			// remove invoices without a balance
			foreach (var purchaseInvoice in purchaseInvoices.ToArray())
			{
				if (!purchaseInvoiceBalances.ContainsKey(purchaseInvoice))
					purchaseInvoices.Remove(purchaseInvoice);

				else if (purchaseInvoiceBalances[purchaseInvoice] == 0)
					purchaseInvoices.Remove(purchaseInvoice);
			}

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.Date,
				align = "center",
				nowrap = true,
			});

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.Invoice,
				align = "center",
				nowrap = true,
			});

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.Description,
			});

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.InvoiceTotal,
				align = "right",
				nowrap = true,
			});

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.Overdue,
				align = "center",
				nowrap = true,
			});

			data.table.columns.Add(new ViewData.Column
			{
				label = Strings.BalanceDue,
				align = "right",
				nowrap = true,
			});

			var provider = Currencies.GetCurrencyProvider(FileID);

			decimal fullTotal = 0;

			foreach (var purchaseInvoice in purchaseInvoices.OrderBy(x => x.IssueDate))
			{
				var row = new ViewData.Row();

				row.cells.Add(new ViewData.Cell
				{
					text = purchaseInvoice.IssueDate
						.ToLocalShortDisplayString(),
				});

				row.cells.Add(new ViewData.Cell
				{
					text = purchaseInvoice.Reference,
				});

				row.cells.Add(new ViewData.Cell
				{
					text = purchaseInvoice.Description
						.IfEmptyReplaceWith(
							$"{Strings.Invoice} {purchaseInvoice.Reference}")
				});

				// Every listed invoice must have a balancing entry here, because the indexer has
				// no fallback.
				row.cells.Add(new ViewData.Cell
				{
					text = purchaseInvoiceBalancesUsingCredits[purchaseInvoice]
						.ToCurrencyString(provider.Get(currency), CurrencySymbol.None),
				});

				string value = null;
				// Days past the due date as a double, e.g. Date the 10th and due the 1st gives 9
				// and shows "9 days"; zero or fewer shows "-" and exactly 1 uses the singular
				// text.
				double daysOverdue = (Date - purchaseInvoice.GetDueDate()).TotalDays;

				value =
					daysOverdue <= 0 ? "-"
					: daysOverdue == 1 ? Strings._1_day
					: string.Format(Strings.XXX_days, daysOverdue.ToString());

				row.cells.Add(new ViewData.Cell
				{
					text = value,
				});

				// The row is added before its last cell, but it is the same object, so the balance
				// cell still lands in the last column.
				data.table.rows.Add(row);

				row.cells.Add(new ViewData.Cell
				{
					text = purchaseInvoiceBalances[purchaseInvoice]
						.ToCurrencyString(
							provider.Get(currency),
							CurrencySymbol.Short),
				});

				// The grand total sums only the listed rows.
				fullTotal += purchaseInvoiceBalances[purchaseInvoice];
			}

			// The aging totals are read from the balance dictionary rather than the listed
			// invoices; zero balances add nothing. A due date equal to the statement date counts
			// as current, and one exactly 30 days before falls in the 1-30 bucket, e.g. Date 31
			// Mar with due 15 Mar is 16 days overdue.
			var currentTotal = purchaseInvoiceBalances
				.Where(y => y.Key.GetDueDate() >= date)
				.Sum(y => y.Value);

			var days30Total = purchaseInvoiceBalances
				.Where(y => y.Key.GetDueDate() < date && y.Key.GetDueDate() >= date30)
				.Sum(y => y.Value);

			var days60Total = purchaseInvoiceBalances
				.Where(y => y.Key.GetDueDate() < date30 && y.Key.GetDueDate() >= date60)
				.Sum(y => y.Value);

			var days90Total = purchaseInvoiceBalances
				.Where(y => y.Key.GetDueDate() < date60 && y.Key.GetDueDate() >= date90)
				.Sum(y => y.Value);

			var over90Total = purchaseInvoiceBalances
				.Where(y => y.Key.GetDueDate() < date90)
				.Where(x => purchaseInvoiceBalances.ContainsKey(x.Key))
				.Sum(y => y.Value);

			// Totals are added in bucket order, from current to over 90 days, with the grand total
			// last.
			data.table.totals.Add(new ViewData.Total
			{
				label = Strings.Current,
				number = currentTotal,
				text = currentTotal.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			data.table.totals.Add(new ViewData.Total
			{
				label = Strings._1_30_days_overdue,
				number = days30Total,
				text = days30Total.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			data.table.totals.Add(new ViewData.Total
			{
				label = Strings._31_60_days_overdue,
				number = days60Total,
				text = days60Total.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			data.table.totals.Add(new ViewData.Total
			{
				label = Strings._61_90_days_overdue,
				number = days90Total,
				text = days90Total.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			data.table.totals.Add(new ViewData.Total
			{
				label = Strings._90plus_days_overdue,
				number = over90Total,
				text = over90Total.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			data.table.totals.Add(new ViewData.Total
			{
				label = Strings.Total,
				inherit_string = true,
				number = fullTotal,
				text = fullTotal.ToCurrencyString(provider.Get(currency), CurrencySymbol.Short),
			});

			return data;
		}
	}
}
