/*
 * Builds the display data for a purchase invoice: header fields, supplier block, line table,
 * payment rows with balance due, an optional total in words, an optional base-currency total, and
 * a status banner. GetViewData drives this, reading the payables ledger after supplier-scoped
 * automatic matching, both directly and through GetInvoiceStatus. The words and base-currency
 * steps read the table's Total row, so they must run after the table is built.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices
{
	[ProtoContract]
	[Serializable]
	sealed class PurchaseInvoiceView: View<TwoAccountsWebdotNet.Model.PurchaseInvoice>
	{
		protected override TwoAccountsWebdotNet.Model.IEmailTemplate GetEmailTemplate()
		{
			return ApplicationData.Get(FileID).Single<EmailTemplateForPurchaseInvoice>();
		}
		protected override Form GetEditHandler()
		{
			return new ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices.PurchaseInvoiceForm()
			{
				FileID = FileID,
				Key = Key,
			};
		}
		protected override View<TwoAccountsWebdotNet.Model.PurchaseInvoice>.CopyToOptions GetCopyToOptions()
		{
			return new View<TwoAccountsWebdotNet.Model.PurchaseInvoice>.CopyToOptions
			{
				SalesAndPurchases = true,
				RecurringPurchaseInvoices = true,
			};
		}
		/// <summary>
		/// No payment button is offered when the invoice or its supplier cannot be found.
		/// </summary>
		protected override View<TwoAccountsWebdotNet.Model.PurchaseInvoice>.CustomButton GetCustomButton()
		{
			TwoAccountsWebdotNet.Model.PurchaseInvoice? purchaseInvoice = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.PurchaseInvoice>(Key);
			if (purchaseInvoice is null)
			{
				return null;
			}
			TwoAccountsWebdotNet.Model.Supplier? supplier = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Supplier>(purchaseInvoice!.Supplier);
			if (supplier is null)
			{
				return null;
			}
			return new View<TwoAccountsWebdotNet.Model.PurchaseInvoice>.CustomButton
			{
				Name = Strings.NewPayment,
				HttpHandler = new ZaldaFen.HttpHandlers.Businesses.Business.Payments.PaymentForm
				{
					FileID = FileID,
					Source = Key,
				}
			};
		}
		/// <summary>
		/// A custom theme applies only when the invoice enables it and a theme key is set; all
		/// other cases, including a missing invoice, return Guid.Empty.
		/// </summary>
		protected override Guid GetTheme()
		{
			TwoAccountsWebdotNet.Model.PurchaseInvoice? i = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.PurchaseInvoice>(Key);
			if (i is not null)
			{
				if (i!.HasPurchaseInvoiceCustomTheme && i.PurchaseInvoiceCustomTheme.HasValue)
				{
					return i!.PurchaseInvoiceCustomTheme!.Value;
				}
			}
			return Guid.Empty;
		}
		/// <summary>
		/// The positive flag is true only for paid in full; negative is true for every other
		/// status.
		/// </summary>
		private (PurchaseInvoices.BalanceStatus age, bool positive, bool negative) GetInvoiceStatus(TwoAccountsWebdotNet.Model.PurchaseInvoice invoice)
		{
			// The payables sum is negated, so a sum of -250 gives 250 still owed. Without a
			// supplier, matching receives null instead of a supplier list.
			decimal balance = -(new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices(invoice.Supplier != null ? new Guid[] { invoice.Supplier!.Value } : null).Where(x => x.GeneralLedgerAccount!.IsAccountsPayable && x.PurchaseInvoice?.Key == invoice.Key).Sum(x => x.AccountAmount));
			DateTime dueDate = invoice.GetDueDate();
			// With today the 10th: due the 9th gives 1 (Overdue), due the 11th gives -1
			// (DueTomorrow), and due the 12th or later gives ComingDue.
			int dueDays = (DateTime.Today - dueDate).Days;
			if (balance < 0)
			{
				return (PurchaseInvoices.BalanceStatus.Overpaid, false, true);
			}
			else if (balance == 0)
			{
				return (PurchaseInvoices.BalanceStatus.PaidInFull, true, false);
			}
			else
			{
				if (dueDays >= 1)
				{
					return (PurchaseInvoices.BalanceStatus.Overdue, false, true);
				}
				else if (dueDays == 0)
				{
					return (PurchaseInvoices.BalanceStatus.DueToday, false, true);
				}
				else if (dueDays == -1)
				{
					return (PurchaseInvoices.BalanceStatus.DueTomorrow, false, true);
				}
				else
				{
					return (PurchaseInvoices.BalanceStatus.ComingDue, false, true);
				}
			}
		}
		protected override View.ViewData GetViewData(TwoAccountsWebdotNet.Model.PurchaseInvoice o)
		{
			View.ViewData viewData = new View.ViewData();
			viewData.title = Strings.PurchaseInvoice;
			viewData.reference = o.Reference;
			viewData.description = o.Description;
			viewData.fields.Add(new View.ViewData.Field
			{
				label = Strings.InvoiceDate,
				text = o.IssueDate.ToLocalShortDisplayString()
			});
			viewData.fields.Add(new View.ViewData.Field
			{
				label = Strings.DueDate,
				text = o.GetDueDate().ToLocalShortDisplayString()
			});

			if (!string.IsNullOrWhiteSpace(o.Reference))
			{
				viewData.fields.Add(new View.ViewData.Field
				{
					label = Strings.InvoiceNumber,
					text = o.Reference
				});
			}

			// A linked order's reference wins; the invoice's free-text order number is used only
			// when the order is missing or its reference is blank.
			TwoAccountsWebdotNet.Model.PurchaseOrder? order = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.PurchaseOrder>(o.PurchaseOrder);
			if (!string.IsNullOrWhiteSpace(order?.Reference))
			{
				viewData.fields.Add(new View.ViewData.Field
				{
					label = Strings.OrderNumber,
					text = order!.Reference
				});
			}
			else if (!string.IsNullOrWhiteSpace(o.OrderNumber))
			{
				viewData.fields.Add(new View.ViewData.Field
				{
					label = Strings.OrderNumber,
					text = o.OrderNumber
				});
			}

			// Recipient and supplier custom fields are filled only when the key is set and the
			// record exists.
			if (o.Supplier.HasValue)
			{
				var obj = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Supplier>(o.Supplier.Value);
				if (obj != null)
				{
					viewData.recipient.code = obj.Code;
					viewData.recipient.name = obj.Name;
					viewData.recipient.address = obj.Address;
					viewData.recipient.email = obj.Email;
					var currency = obj.Currency;
					viewData.custom_fields.AddRange(GetCustomFields(typeof(TwoAccountsWebdotNet.Model.Supplier), obj.CustomFields));
				}
			}
			// The tax column and line numbers follow the invoice's switches; images, due dates and
			// expiry dates are never shown.
			viewData.table = View.GetTable(FileID: FileID, o: o, includeTax: o.ShowTaxAmountColumn, includeLineTotalAmount: true, includeImage: false, includeLineNumber: o.HasLineNumber, includeDueDate: false, includeExpiryDate: false);
			if (!o.HideBalanceDue)
			{
				// Unlike GetInvoiceStatus, this also filters on supplier. The array is enumerated
				// several times below.
				TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedgerTransaction[] transactions = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices(!o.Supplier.HasValue ? null : new Guid[] { o.Supplier.Value }).Where(x => x.GeneralLedgerAccount!.IsAccountsPayable && x.Supplier?.Key == o.Supplier && x.PurchaseInvoice?.Key == Key).ToArray();
				foreach (var transaction in transactions.OrderBy(x => x.Date))
				{
					// Only lines without PurchaseInvoiceAsTransaction become rows, but every
					// matched line still counts toward the balance.
					if (transaction.PurchaseInvoiceAsTransaction is null)
					{
						string transactionAmount = string.Empty;
						// The transaction-currency amount, as an absolute value, is shown only for
						// foreign-currency lines; otherwise the blank part is dropped from the
						// label.
						if (transaction.TransactionCurrency != transaction.AccountCurrency)
						{
							transactionAmount = (transaction.TransactionAmount < 0 ? -transaction.TransactionAmount : transaction.TransactionAmount).ToCurrencyString(transaction.TransactionCurrency, CurrencySymbol.Short);
						}
						// The label joins the transaction name, the original date (or the ledger
						// date), and the optional foreign amount.
						string amountDesc = string.Join(" — ", new string[] { transaction.Transaction!.GetTransactionName(), (transaction.OriginalDate ?? transaction.Date).ToLocalShortDisplayString(), transactionAmount }.Where(x => !string.IsNullOrWhiteSpace(x)).ToArray());
						viewData.table!.totals.Add(new View.ViewData.Total
						{
							label = amountDesc,
							text = (-transaction.AccountAmount).ToCurrencyString(transaction.AccountCurrency, CurrencySymbol.Short),
						});
					}
				}
				// Any guarantees that First below has an element.
				if (transactions.Any(x => x.PurchaseInvoiceAsTransaction is null))
				{
					// An invoice line of -500 and a payment of 200 give a balance of 300.
					decimal balance = -(transactions.Sum(x => x.AccountAmount));
					viewData.table!.totals.Add(new View.ViewData.Total
					{
						label = Strings.BalanceDue,
						inherit_string = true,
						text = balance.ToCurrencyString(transactions.First().AccountCurrency, CurrencySymbol.Short),
					});
				}
			}

			TwoAccountsWebdotNet.Query.CurrencyProvider cp = TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(FileID);
			// Stays null when there is no supplier or it is not found; that null is what the
			// currency lookup below receives.
			Guid? supplierCurrencyKey = null;
			if (o.Supplier.HasValue)
			{
				TwoAccountsWebdotNet.Model.Supplier? supplier = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Supplier>(o.Supplier!.Value);
				if (supplier is not null)
				{
					supplierCurrencyKey = supplier.Currency;
				}
			}

			if (o.TotalAmountInWords)
			{
				// Without a Total row, no words field is added.
				View.ViewData.Total? total = viewData.table!.totals.LastOrDefault(x => x.label == Strings.Total);
				if (total != null)
				{
					string temp = string.Empty;
					TwoAccountsWebdotNet.Model.Currency currency = TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(FileID).Get(supplierCurrencyKey);
					// The Bengali speller is chosen by currency prefix or code, or whenever the UI
					// language is bn, whatever the currency.
					if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || TwoAccountsWebdotNet.Globalization.Languages.GetLanguage() == "bn")
					{
						temp = total.number.spell_out_bengali(currency.GetDecimalPlaces(), true);
					}
					else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
					{
						temp += $"{total.number.spell_out_rupees()} Rupees";
						// The cast truncates: 1234.56 gives 123456 % 100 = 56, spelled out as
						// Paise. A remainder of 0 appends Only, and 1 appends One Paisa.
						decimal remainder = (long)(total.number * 100) % 100;
						temp = (remainder == 0 ? temp + " Only" : remainder == 1 ? temp + " and One Paisa" : $"{temp} and {remainder.spell_out_rupees()} Paise");
					}
					else
					{
						try
						{
							int decimalPlaces = currency.GetDecimalPlaces();
							long divisor = 1;
							for (int i = 0; i < decimalPlaces; i++)
							{
								divisor *= 10;
							}
							WrittenNumber.Models.Option options = new WrittenNumber.Models.Option
							{
								Language = Languages.GetLanguage(),
								Currency = currency.GetCode(),
							};
							// The decimal-to-long cast drops the fraction. A value outside the
							// long range throws OverflowException, whose message replaces the
							// text.
							string amountInWords = WrittenNumber.NumberExtension.WrittenNumber((long)total.number, options);
							if (amountInWords.Length > 0)
							{
								char c = char.ToUpper(amountInWords[0]);
								amountInWords = c + amountInWords.Substring(1);
							}
							temp += amountInWords;

							// With 2 places, 1234.56 gives 56, written as the And string, then
							// 56/100 only. The denominator is 1 followed by decimalPlaces zeros.
							long decimals = (long)(total.number * divisor) % divisor;
							if (decimals > 0)
							{
								temp += $" {Strings.And} {decimals}/1{string.Empty.PadLeft(decimalPlaces, '0')} only";
							}
							else
							{
								temp += " only";
							}
						}
						catch (OverflowException ex)
						{
							temp = ex.Message;
						}
					}
					viewData.custom_fields.Add(new View.ViewData.CustomField
					{
						label = Strings.TotalAmountInWords,
						text = temp,
					});
				}
			}

			// Requires the option, a known supplier currency, and a positive rate, which also
			// keeps the inverse branch from dividing by zero.
			if (o.TotalAmountInBaseCurrency && supplierCurrencyKey.HasValue && o.ExchangeRate > 0.0M)
			{
				var total = viewData.table!.totals.LastOrDefault(x => x.label == Strings.Total);
				if (total != null)
				{
					TwoAccountsWebdotNet.Model.BaseCurrency baseCurrency = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.BaseCurrency>();
					if (!string.IsNullOrWhiteSpace(baseCurrency.GetCode()))
					{
						decimal total_value = 0;
						// Total 200 at rate 1.5 gives 300, or 133.33 when inverse, rounded to
						// base-currency places away from zero.
						if (!o.ExchangeRateIsInverse)
						{
							total_value = Math.Round(total.number * o.ExchangeRate, baseCurrency.GetDecimalPlaces(), MidpointRounding.AwayFromZero);
						}
						if (o.ExchangeRateIsInverse)
						{
							total_value = Math.Round(total.number / o.ExchangeRate, baseCurrency.GetDecimalPlaces(), MidpointRounding.AwayFromZero);
						}
						viewData.custom_fields.Add(new View.ViewData.CustomField
						{
							label = "Total amount in " + baseCurrency.GetCode(),
							text = total_value.ToCurrencyString(baseCurrency, CurrencySymbol.Long),
						});
					}
				}
			}
			// Status values with no mapped string fall back to their enum name.
			if (!o.HideBalanceDue)
			{
				var (age, positive, negative) = GetInvoiceStatus(o);
				viewData.inherit_string.positive = positive;
				viewData.inherit_string.negative = negative;
				viewData.inherit_string.text = age switch
				{
					PurchaseInvoices.BalanceStatus.PaidInFull => Strings.PaidInFull,
					PurchaseInvoices.BalanceStatus.Overdue => Strings.Overdue,
					PurchaseInvoices.BalanceStatus.DueToday => Strings.DueToday,
					PurchaseInvoices.BalanceStatus.DueTomorrow => Strings.DueTomorrow,
					PurchaseInvoices.BalanceStatus.DueYesterday => Strings.DueYesterday,
					PurchaseInvoices.BalanceStatus.ComingDue => Strings.ComingDue,
					PurchaseInvoices.BalanceStatus.Overpaid => Strings.Overpaid,
					_ => age.ToString()
				};
			}
			return viewData;
		}
	}
}
