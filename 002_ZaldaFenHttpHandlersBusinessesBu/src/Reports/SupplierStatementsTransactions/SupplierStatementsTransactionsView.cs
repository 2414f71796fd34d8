/*
 * Builds a statement for one supplier from general ledger entries on accounts payable accounts,
 * covering From..To. Entries before From collapse into a single opening balance, shown as a row
 * only when nonzero. Each entry from From onward becomes a row that carries a running balance.
 * Entries after To are dropped by the initial query. Totals for opening balance, debits, credits
 * and closing balance come after the rows.
 */
using ProtoBuf;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsTransactions
{
	[ProtoContract]
	sealed class SupplierStatementsTransactionsView : View<Supplier>
	{
		[ProtoMember(1)]
		public System.DateTime From;
		[ProtoMember(2)]
		public System.DateTime To;
		[ProtoMember(3)]
		public System.Guid? Theme;
		protected override System.Guid GetTheme() => Theme ?? System.Guid.Empty;
		protected override bool CanHaveAttachments() => false;

		protected override ViewData GetViewData(Supplier o)
		{
			var viewData = new ViewData();
			viewData.title = Strings.SupplierStatementsTransactions;
			viewData.fields.Add(new() { label = Strings.FromDate, text = From.ToLocalShortDisplayString() });
			viewData.fields.Add(new() { label = Strings.ToDate, text = To.ToLocalShortDisplayString() });
			viewData.recipient.code = o.Code;
			viewData.recipient.name = o.Name;
			viewData.recipient.address = o.Address;
			viewData.recipient.email = o.Email;
			var currency = o.Currency;
			// Within one date, negative amounts come first, because ThenByDescending on a bool
			// places true before false. This order shapes the running balance shown on each row.
			var list = new GeneralLedger(FileID).Where(x => x.Date <= To && x.GeneralLedgerAccount.IsAccountsPayable && x.Supplier?.Key == Key).OrderBy(x => x.Date).ThenByDescending(x => x.AccountAmount < 0).ToArray();
			{
				viewData.table.columns.Add(new() { label = Strings.Date, align = "center", nowrap = true });
				viewData.table.columns.Add(new() { label = Strings.Description });
				viewData.table.columns.Add(new() { label = Strings.Debit, align = "right", nowrap = true });
				viewData.table.columns.Add(new() { label = Strings.Credit, align = "right", nowrap = true });
				viewData.table.columns.Add(new() { label = Strings.Balance, align = "right", nowrap = true });
			}
			{
				var currencyProvider = Currencies.GetCurrencyProvider(FileID);
				decimal openingBalance = default;
				decimal balance = default;
				{
					// Every entry before From is summed to seed the running balance. For example,
					// amounts -300 and 100 give -200, which becomes both the opening row and the
					// opening total.
					var x = list.Where(x => x.Date < From).Sum(x => x.AccountAmount);
					balance = x;
					if (x != 0)
					{
						openingBalance = x;
						var row = new ViewData.Row()
						{
							cells =
							{
								new() { text = From.ToLocalShortDisplayString() },
								new() { text = Strings.Opening_balance },
								new(),
								new(),
								new() { text = x.ToCurrencyStringAsDrCr(currencyProvider.Get(currency)) }
							}
						};
						viewData.table.rows.Add(row);
					}
				}
				decimal totalDR = default;
                decimal totalCR = default;
                foreach (var x in list.Where(x => x.Date >= From))
				{
					balance += x.AccountAmount;
					var row = new ViewData.Row();
					row.cells.Add(new() { text = x.Date.ToLocalShortDisplayString() });
					// The first branch that matches the transaction type builds the description.
					// Types with no branch of their own fall back to name and description.
					string? description;
                    if (x.Transaction is DebitNote)
                    {
                        description = x.Transaction.GetNameAndDescription();
                    }
                    else if (x.Transaction is JournalEntry)
					{
						// Takes the first non-blank of the line description, the transaction
						// description and the transaction name.
						description = x.TransactionLine?.GetLineDescription(x.Transaction);
						if (string.IsNullOrWhiteSpace(description))
							description = x.Transaction.GetDescriptionOrNull();
						if (string.IsNullOrWhiteSpace(description))
							description = x.Transaction.GetTransactionName();
                    }
                    else if (x.Transaction is Receipt)
                    {
                        // A blank title defaults to Refund. Then comes the receipt reference, and
                        // then either the line description or, when that is blank, the transaction
                        // description. x.Receipt is read without a null check, so receipt entries
                        // must carry it.
                        description = x.Transaction.TransactionTitle;
                        if (string.IsNullOrWhiteSpace(description))
							description = Strings.Refund;
                        if (!string.IsNullOrWhiteSpace(x.Receipt!.Reference))
							description += " " + x.Receipt.Reference;
                        if (!string.IsNullOrWhiteSpace(x.TransactionLine?.GetDescriptionOrNull(x.Transaction)))
							description += " — " + x.TransactionLine.GetDescriptionOrNull(x.Transaction);
						else if (!string.IsNullOrWhiteSpace(x.Transaction.GetDescriptionOrNull()))
							description += " — " + x.Transaction.GetDescriptionOrNull();
                    }
                    else if (x.Transaction is Payment)
                    {
                        // Same pattern as receipts, with Payment as the default title and the
                        // payment's reference.
                        description = x.Transaction.TransactionTitle;
                        if (string.IsNullOrWhiteSpace(description))
                            description = Strings.Payment;
                        if (!string.IsNullOrWhiteSpace(x.Payment!.Reference))
                            description += " " + x.Payment.Reference;
						if (!string.IsNullOrWhiteSpace(x.TransactionLine?.GetDescriptionOrNull(x.Transaction)))
							description += " — " + x.TransactionLine.GetDescriptionOrNull(x.Transaction);
						else if (!string.IsNullOrWhiteSpace(x.Transaction.GetDescriptionOrNull()))
							description += " — " + x.Transaction.GetDescriptionOrNull();
                    }
                    else if (x.Transaction is PurchaseInvoice)
                    {
                        // Invoice rows show the Invoice label, the reference and the transaction
                        // description, but never a line description.
                        description = Strings.Invoice;
                        if (!string.IsNullOrWhiteSpace(((PurchaseInvoice)x.Transaction).Reference))
                            description += " " + ((PurchaseInvoice)x.Transaction).Reference;
                        if (!string.IsNullOrWhiteSpace(x.Transaction.GetDescriptionOrNull()))
							description += " — " + x.Transaction.GetDescriptionOrNull();
                    }
                    else
                    {
                        description = x.Transaction.GetNameAndDescription();
                    }
                    // Non-invoice entries tied to a purchase invoice get an invoice prefix. A
                    // payment against reference 42 becomes "Invoice 42 — " plus its description.
                    // Trim removes the trailing space when the reference is blank.
                    if (!(x.Transaction is PurchaseInvoice) && x.PurchaseInvoice is not null)
						description = (Strings.Invoice + " " + x.PurchaseInvoice.Reference).Trim() + " — " + description;

                    // Zero amounts count in neither total, and totalCR builds up as a negative
                    // number.
                    if (x.AccountAmount > 0)
                        totalDR += x.AccountAmount;
                    if (x.AccountAmount < 0)
                        totalCR += x.AccountAmount;
                    row.cells.Add(new() { text = description });
					// Row amounts use the entry's own account currency. The opening row and the
					// totals use the supplier's currency through the provider.
					row.cells.Add(new() { text = x.AccountAmount > 0 ? x.AccountAmount.ToCurrencyString(x.AccountCurrency) : null });
					// The test is <= 0, so a zero-amount entry shows 0 in the credit column
					// instead of leaving both amount columns empty.
					row.cells.Add(new() { text = x.AccountAmount <= 0 ? (x.AccountAmount * -1).ToCurrencyString(x.AccountCurrency) : null });
					row.cells.Add(new() { text = balance.ToCurrencyStringAsDrCr(x.AccountCurrency) });
					viewData.table.rows.Add(row);
				}
				// Follows the same nonzero rule as the opening row, so the two appear together.
				if (openingBalance != 0)
				{
                    viewData.table.totals.Add(new() { label = Strings.Opening_balance, number = openingBalance, text = openingBalance.ToCurrencyStringAsDrCr(currencyProvider.Get(currency), CurrencySymbol.Short) });
                }
                viewData.table.totals.Add(new() { label = Strings.Total_debits, number = totalDR, text = totalDR.ToCurrencyStringAsDrCr(currencyProvider.Get(currency), CurrencySymbol.Short) });
                viewData.table.totals.Add(new() { label = Strings.Total_credits, number = totalCR, text = totalCR.ToCurrencyStringAsDrCr(currencyProvider.Get(currency), CurrencySymbol.Short) });
                // The closing balance equals opening plus totalDR plus totalCR. For example, -200
                // + 150 + (-400) gives -450.
                viewData.table.totals.Add(new() { label = Strings.Closing_balance, inherit_string = true, number = balance, text = balance.ToCurrencyStringAsDrCr(currencyProvider.Get(currency), CurrencySymbol.Short) });
			}
			return viewData;
		}
	}
}
