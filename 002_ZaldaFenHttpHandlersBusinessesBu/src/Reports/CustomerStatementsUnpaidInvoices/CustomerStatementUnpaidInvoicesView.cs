/*
 * Builds the view data for one customer's statement of unpaid sales invoices as of Date. It loads
 * the customer's invoices issued by that date and takes the general ledger's automatic invoice
 * matching, keeping only receivables lines for this customer that are tied to an invoice. Those
 * lines give two per-invoice sums: the posted invoice total and the net balance still due.
 * Invoices with no matched lines or a zero balance are dropped, and the rest become table rows
 * ordered by issue date. Aging totals and a grand total follow the rows.
 */
using BCrypt.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Globalization.Strings;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsUnpaidInvoices
{
	[ProtoBuf.ProtoContractAttribute()]
	internal sealed class CustomerStatementUnpaidInvoicesView : View<Customer>
	{
		/// <summary>
		/// Statement cut-off: invoices and ledger lines after it are excluded, and overdue days and
		/// aging buckets are measured from it.
		/// </summary>
		[ProtoBuf.ProtoMemberAttribute(1)]
		public DateTime Date;

		/// <summary>
		/// A null Theme is passed to the base as Guid.Empty by GetTheme.
		/// </summary>
		[ProtoBuf.ProtoMemberAttribute(2)]
		public Guid? Theme;

		protected override IEmailTemplate GetEmailTemplate()
		{
			return ApplicationData.Get(FileID).Single<EmailTemplateForCustomerStatement>();
		}

		protected override Guid GetTheme()
		{
			return Theme ?? Guid.Empty;
		}

		protected override bool CanHaveAttachments()
		{
			return false;
		}

		protected override CopyToOptions GetCopyToOptions()
		{
			return new CopyToOptions()
			{
				Receipts = true
			};
		}

		protected override ViewData GetViewData(Customer o)
		{
			var vd = new ViewData();
			vd.title = Strings.CustomerStatementsUnpaidInvoices;
			vd.fields.Add(new ViewData.Field()
			{
				label = Strings.Date,
				text = Date.ToLocalShortDisplayString()
			});
			vd.recipient.code = o.Code;
			vd.recipient.name = o.Name;
			vd.recipient.address = o.BillingAddress;
			vd.recipient.email = o.Email;
			var currencyGuid = o.Currency;
			// Key is the customer; this list is pruned below to invoices that still owe money.
			var invoices = ApplicationData.Get(FileID).OfType<SalesInvoice>().Where(x => x.Customer == Key && x.IssueDate <= Date).ToList();
			// Automatic matching ties receivables lines such as receipts to the sales invoice they
			// settle, so each line's SalesInvoice names the invoice it counts against.
			var gls = new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices(Key).Where(x => x.Date <= Date).Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer?.Key == Key && x.SalesInvoice != null).ToArray();
			// Sums only the invoice's own balancing lines, keyed by the invoice transaction, which
			// gives the total shown in the invoice total column.
			var amounts = gls.Where(x => x.Transaction is SalesInvoice && x.IsBalancing).GroupBy(x => x.Transaction).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount));
			// Nets every matched line per invoice, so payments offset charges: an invoice posted
			// at 500 with a 200 receipt gives 300 due.
			var duesList = gls.GroupBy(x => x.SalesInvoice).ToDictionary(x => x.Key, x => x.Sum(y => y.AccountAmount));
			var date30 = Date.AddDays(-30);
			var date60 = Date.AddDays(-60);
			var date90 = Date.AddDays(-90);
			// Iterates over a copy because removing from a List while enumerating it throws.
			foreach (var item in invoices.ToArray())
			{
				if (!duesList.ContainsKey(item))
					invoices.Remove(item);
				else if (duesList[item] == 0)
					invoices.Remove(item);
			}
			// The order number column is added only when at least one remaining invoice has a
			// linked sales order or an order number.
			var hasOrders = invoices.Any(x => x.SalesOrder.HasValue || !string.IsNullOrWhiteSpace(x.OrderNumber));
			vd.table.columns.Add(new ViewData.Column()
			{
				label = Strings.Date,
				align = "center",
				nowrap = true
			});
			if (hasOrders)
			{
				vd.table.columns.Add(new ViewData.Column()
				{
					label = OrderNumber,
					align = "center"
				});
			}
			vd.table.columns.Add(new ViewData.Column()
			{
				label = Invoice,
				align = "center",
				nowrap = true
			});
			vd.table.columns.Add(new ViewData.Column()
			{
				label = Strings.Description
			});
			vd.table.columns.Add(new ViewData.Column()
			{
				label = InvoiceTotal,
				align = "right",
				nowrap = true
			});
			vd.table.columns.Add(new ViewData.Column()
			{
				label = Overdue,
				align = "center",
				nowrap = true
			});
			vd.table.columns.Add(new ViewData.Column()
			{
				label = BalanceDue,
				align = "right",
				nowrap = true
			});
			var currencyProvider = Currencies.GetCurrencyProvider(FileID);
			var balanceDueTotal = new decimal();
			foreach (var item in invoices.OrderBy(x => x.IssueDate))
			{
				var row = new ViewData.Row();
				row.cells.Add(new ViewData.Cell()
				{
					text = item.IssueDate.ToLocalShortDisplayString()
				});
				if (hasOrders)
					row.cells.Add(new ViewData.Cell()
					{
						text = ApplicationData.Get(FileID).SingleOrDefault<SalesOrder>(item.SalesOrder)?.GetName() ?? item.OrderNumber
					});
				row.cells.Add(new ViewData.Cell()
				{
					text = item.Reference
				});
				row.cells.Add(new ViewData.Cell()
				{
					text = item.Description.IfEmptyReplaceWith(Invoice + " " + item.Reference)
				});
				row.cells.Add(new ViewData.Cell()
				{
					text = amounts[item].ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.None)
				});
				string text = null;
				// Date 10 March with due date 1 March gives 9, shown as "9 days"; a due date on or
				// after Date shows "-".
				var overdueDays = (Date - item.GetDueDate()).TotalDays;
				text = overdueDays <= 0 ? "-" : overdueDays == 1 ? _1_day : string.Format(XXX_days, overdueDays.ToString());
				row.cells.Add(new ViewData.Cell()
				{
					text = text
				});
				// The row is added before its last cell; because the list holds the same object,
				// the balance cell still appears in it.
				vd.table.rows.Add(row);
				row.cells.Add(new ViewData.Cell()
				{
					text = duesList[item].ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
				});
				balanceDueTotal += duesList[item];
			}
			// Buckets by due date relative to Date: with Date 30 June, a due date of 15 June falls
			// in 1–30 days and 20 May in 31–60. Zero-balance invoices remain in duesList but add
			// nothing.
			var current = duesList.Where(x => x.Key.GetDueDate() >= Date).Sum(x => x.Value);
			var days1_30 = duesList.Where(x => x.Key.GetDueDate() < Date && x.Key.GetDueDate() >= date30).Sum(x => x.Value);
			var days31_60 = duesList.Where(x => x.Key.GetDueDate() < date30 && x.Key.GetDueDate() >= date60).Sum(x => x.Value);
			var days61_90 = duesList.Where(x => x.Key.GetDueDate() < date60 && x.Key.GetDueDate() >= date90).Sum(x => x.Value);
			var days91s = duesList.Where(x => x.Key.GetDueDate() < date90).Sum(x => x.Value);
			vd.table.totals.Add(new ViewData.Total()
			{
				label = Current,
				number = current,
				text = current.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			vd.table.totals.Add(new ViewData.Total()
			{
				label = _1_30_days_overdue,
				number = days1_30,
				text = days1_30.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			vd.table.totals.Add(new ViewData.Total()
			{
				label = _31_60_days_overdue,
				number = days31_60,
				text = days31_60.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			vd.table.totals.Add(new ViewData.Total()
			{
				label = _61_90_days_overdue,
				number = days61_90,
				text = days61_90.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			vd.table.totals.Add(new ViewData.Total()
			{
				label = _90plus_days_overdue,
				number = days91s,
				text = days91s.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			// The grand total is the sum of the balance cells of the rows shown.
			vd.table.totals.Add(new ViewData.Total()
			{
				label = Strings.Total,
				inherit_string = true,
				number = balanceDueTotal,
				text = balanceDueTotal.ToCurrencyString(currencyProvider.Get(currencyGuid), CurrencySymbol.Short)
			});
			return vd;
		}
	}
}
