/*
 * Renders one customer's statement for the period From–To from receivable general ledger entries.
 * The entries are combined into an optional opening balance row, one row per in-period entry with
 * a running balance, and totals. From, To and Theme are serialized fields set by the list row that
 * opens this view. Key identifies the customer whose entries are selected.
 */
using System;
using System.Linq;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions
{
	[ProtoBuf.ProtoContract()]
	sealed class CustomerStatementsTransactionsView : View<TwoAccountsWebdotNet.Model.Customer>
	{
		[ProtoBuf.ProtoMember( 1 )]
		public DateTime From;

		[ProtoBuf.ProtoMember( 2 )]
		public DateTime To;

		/// <summary>
		/// Null means no theme was chosen; GetTheme then returns Guid.Empty.
		/// </summary>
		[ProtoBuf.ProtoMember( 3 )]
		public Guid? Theme;


		/// <summary>
		/// Single requires exactly one customer statement email template in the file.
		/// </summary>
		protected override IEmailTemplate GetEmailTemplate()
		{
			return ApplicationData.Get( FileID ).Single<EmailTemplateForCustomerStatement>();
		}

		protected override Guid GetTheme()
		{
			return Theme ?? Guid.Empty;
		}

		protected override bool CanHaveAttachments()
		{
			return false;
		}

		protected override ViewData GetViewData( Customer o )
		{
			var data = new ViewData()
			{
				title = Strings.CustomerStatementsTransactions
			};


			data.fields.Add( new ViewData.Field
			{
				label = Strings.FromDate,
				text = From.ToLocalShortDisplayString()
			} );

			data.fields.Add( new ViewData.Field
			{
				label = Strings.ToDate,
				text = To.ToLocalShortDisplayString()
			} );

			data.recipient.code = o.Code;
			data.recipient.name = o.Name;
			data.recipient.address = o.BillingAddress;
			data.recipient.email = o.Email;

			var currencyProvider = Currencies.GetCurrencyProvider( FileID );

			var currency = o.Currency;

			// Ties on the same date put positive amounts first, because ordering descending by a
			// bool places true before false.
			var transactions = new GeneralLedger( FileID ).Where( x => x.Date <= To && x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer?.Key == Key ).OrderBy( x => x.Date ).ThenByDescending( x => x.AccountAmount > 0 ).ToArray();

			data.table.columns.Add( new ViewData.Column() { label = Strings.Date, align = "center", nowrap = true } );
			data.table.columns.Add( new ViewData.Column() { label = Strings.Description } );
			data.table.columns.Add( new ViewData.Column() { label = Strings.Debit, align = "right", nowrap = true } );
			data.table.columns.Add( new ViewData.Column() { label = Strings.Credit, align = "right", nowrap = true } );
			data.table.columns.Add( new ViewData.Column() { label = Strings.Balance, align = "right", nowrap = true } );

			decimal balance = 0;

			// Everything dated before From collapses into one opening figure. That figure also
			// seeds the running balance, so later rows show cumulative totals.
			var opening_balance = transactions.Where( x => x.Date < From ).Sum( x => x.AccountAmount );

			// A zero opening balance produces no opening row and, further down, no opening total.
			if ( opening_balance != 0 )
			{
				balance = opening_balance;

				var row = new ViewData.Row()
				{
					cells =
					{
						new ViewData.Cell() { text = From.ToLocalShortDisplayString() },
						new ViewData.Cell() { text = Strings.Opening_balance },
						new ViewData.Cell(),
						new ViewData.Cell(),
						new ViewData.Cell() { text = opening_balance.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.None ) }
					}
				};

				data.table.rows.Add( row );
			}

			decimal debits = default;
			decimal credits = default;

			// Each in-period amount is added before the row is built, so the balance cell shows
			// the balance after that entry.
			foreach ( var entry in transactions.Where( x => x.Date >= From ) )
			{
				balance += entry.AccountAmount;

				var row = new ViewData.Row();

				row.cells.Add( new ViewData.Cell() { text = entry.Date.ToLocalShortDisplayString() } );

				string description = null;

				// Journal entries fall back from the line description, to the transaction
				// description, to the transaction name, taking the first that is not blank.
				if ( entry.Transaction is JournalEntry )
				{
					description = entry.TransactionLine?.GetLineDescription( entry.Transaction );

					if ( string.IsNullOrWhiteSpace( description ) )
					{
						description = entry.Transaction.GetDescriptionOrNull();
					}

					if ( string.IsNullOrWhiteSpace( description ) )
					{
						description = entry.Transaction.GetTransactionName();
					}
				}
				else if ( entry.Transaction is Receipt )
				{
					// A receipt's title is used first, falling back to the generic receipt label.
					// Its reference and then one description are appended, with the line
					// description preferred over the transaction's.
					description = entry.Transaction.TransactionTitle;

					if ( string.IsNullOrWhiteSpace( description ) )
					{
						description = Strings.Receipt;
					}
					if ( ! string.IsNullOrWhiteSpace( entry.Receipt.Reference ) )
					{
						description += " " + entry.Receipt.Reference;
					}

					if ( ! string.IsNullOrWhiteSpace( entry.TransactionLine?.GetDescriptionOrNull( entry.Transaction ) ) )
					{
						description += " — " + entry.TransactionLine.GetDescriptionOrNull( entry.Transaction );
					}
					else if ( ! string.IsNullOrWhiteSpace( entry.Transaction.GetDescriptionOrNull() ) )
					{
						description += " — " + entry.Transaction.GetDescriptionOrNull();
					}
				}
				else if ( entry.Transaction is Payment )
				{
					// Payments follow the same pattern as receipts, but with the refund label as
					// the fallback.
					description = entry.Transaction.TransactionTitle;

					if ( string.IsNullOrWhiteSpace( description ) )
					{
						description = Strings.Refund;
					}
					if ( ! string.IsNullOrWhiteSpace( entry.Payment.Reference ) )
					{
						description += " " + entry.Payment.Reference;
					}

					if ( ! string.IsNullOrWhiteSpace( entry.TransactionLine?.GetDescriptionOrNull( entry.Transaction ) ) )
					{
						description += " — " + entry.TransactionLine.GetDescriptionOrNull( entry.Transaction );
					}
					else if ( ! string.IsNullOrWhiteSpace( entry.Transaction.GetDescriptionOrNull() ) )
					{
						description += " — " + entry.Transaction.GetDescriptionOrNull();
					}
				}
				else if ( entry.Transaction is SalesInvoice )
				{
					// An invoice is described by the invoice label plus its reference and
					// description, when those are present.
					description = Strings.Invoice;

					if ( ! string.IsNullOrWhiteSpace( ( (SalesInvoice) entry.Transaction ).Reference ) )
					{
						description += " " + ( (SalesInvoice) entry.Transaction ).Reference;
					}

					if ( ! string.IsNullOrWhiteSpace( entry.Transaction.GetDescriptionOrNull() ) )
					{
						description += " — " + entry.Transaction.GetDescriptionOrNull();
					}
				}
				else
				{
					// Any other transaction type uses its combined name and description.
					description = entry.Transaction.GetNameAndDescription();
				}

				// Non-invoice entries linked to a sales invoice get the invoice reference
				// prefixed, so a receipt against an invoice reads as that invoice followed by the
				// receipt text.
				if ( !( entry.Transaction is SalesInvoice ) && entry.SalesInvoice != null )
				{
					description = ( Strings.Invoice + " " + entry.SalesInvoice.Reference ).Trim() + " — " + description;
				}

				row.cells.Add( new ViewData.Cell() { text = description } );


				// An amount of zero counts as a debit here, so it shows in the debit column; only
				// negative amounts reach the credit column, shown negated.
				row.cells.Add( new ViewData.Cell() { text = ( entry.AccountAmount >= 0 ) ? entry.AccountAmount.ToCurrencyString( currencyProvider.Get( currency ), CurrencySymbol.None ) : null } );
				row.cells.Add( new ViewData.Cell() { text = ( entry.AccountAmount < 0 ) ? ( entry.AccountAmount * -1 ).ToCurrencyString( currencyProvider.Get( currency ), CurrencySymbol.None ) : null } );
				row.cells.Add( new ViewData.Cell() { text = balance.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.None ) } );

				data.table.rows.Add( row );

				// Credits accumulate as a negative sum. Opening plus debits plus credits therefore
				// equals the closing balance: for example, 50 + 100 + (-30) = 120.
				if ( entry.AccountAmount > 0 )
				{
					debits += entry.AccountAmount;
				}
				if ( entry.AccountAmount < 0 )
				{
					credits += entry.AccountAmount;
				}
			}

			// The opening total appears only under the same nonzero condition as the opening row.
			if ( opening_balance != 0 )
			{
				data.table.totals.Add( new ViewData.Total
				{
					label = Strings.Opening_balance,
					number = opening_balance,
					text = opening_balance.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.Short )
				} );
			}

			data.table.totals.Add( new ViewData.Total
			{
				label = Strings.Total_debits,
				number = debits,
				text = debits.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.Short )
			} );
			data.table.totals.Add( new ViewData.Total
			{
				label = Strings.Total_credits,
				number = credits,
				text = credits.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.Short )
			} );
			// After the loop, balance holds the closing balance. With no in-period entries, it
			// equals the opening balance.
			data.table.totals.Add( new ViewData.Total
			{
				label = Strings.Closing_balance,
				inherit_string = true,
				number = balance,
				text = balance.ToCurrencyStringAsDrCr( currencyProvider.Get( currency ), CurrencySymbol.Short )
			} );

			return data;
		}
	}
}
