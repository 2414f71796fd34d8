/*
 * Builds the printable view of a single payment for the file and key held by the base view. It
 * picks the email template, the edit form, an optional custom theme and the copy-to targets. It
 * turns a Payment into ViewData with a title, recipient, date and reference fields, the line table
 * and custom fields. The recipient comes from the customer or supplier record chosen by the payee
 * type, or from the free-text contact. When asked, the table's grand total is also written out in
 * words, with separate wording for Bengali, rupee and other currencies.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.Extensions;
using WrittenNumber;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Payments
{
	[ProtoBuf.ProtoContract]
	internal sealed class PaymentView : View<Payment>
	{

		protected override IEmailTemplate GetEmailTemplate()
		{
			return ApplicationData.Get(FileID).Single<EmailTemplateForPayment>();
		}

		protected override Form GetEditHandler()
		{
			return new PaymentForm { FileID = FileID, Key = Key };
		}

		protected override Guid GetTheme()
		{
			var record = ApplicationData.Get(FileID).SingleOrDefault<Payment>(Key);
			// A custom theme applies only when its flag is set and a theme is chosen; any other
			// case, including a missing record, returns Guid.Empty.
			if (record != null && record.CustomTheme && record.PaymentCustomTheme != null)
			{
				return record.PaymentCustomTheme.Value;
			}

			return Guid.Empty;
		}

		protected override CopyToOptions GetCopyToOptions()
		{
			return new CopyToOptions { Receipts = true, Payments = true, RecurringPayments = true };
		}

		protected override ViewData GetViewData(Payment o)
		{
			var viewData = new ViewData
			{
				title = Strings.Payment
			};

			// The custom title replaces the default only when it is enabled and not blank.
			if (o.HasPaymentCustomTitle && !string.IsNullOrWhiteSpace(o.PaymentCustomTitle))
			{
				viewData.title = o.PaymentCustomTitle;
			}
			viewData.reference = o.Reference;
			viewData.description = o.Description;

			// Recipient details and custom fields come from the record that matches the payee
			// type; if that record is not found, the recipient stays unset.
			if (o.Payee == PayerPayeeType.Customer)
			{
				Customer customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer);
				if (customer != null)
				{
					viewData.recipient.code = customer.Code;
					viewData.recipient.name = customer.Name;
					viewData.recipient.address = customer.BillingAddress;
					viewData.recipient.email = customer.Email;
					viewData.custom_fields.AddRange(GetCustomFields(typeof(Customer), customer.CustomFields));
					viewData.custom_fields.AddRange(GetCustomFields2(typeof(Customer), customer.CustomFields2));
				}
			}

			if (o.Payee == PayerPayeeType.Supplier)
			{
				Supplier supplier = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier);
				if (supplier != null)
				{
					viewData.recipient.code = supplier.Code;
					viewData.recipient.name = supplier.Name;
					viewData.recipient.address = supplier.Address;
					viewData.recipient.email = supplier.Email;
					viewData.custom_fields.AddRange(GetCustomFields(typeof(Supplier), supplier.CustomFields));
					viewData.custom_fields.AddRange(GetCustomFields2(typeof(Supplier), supplier.CustomFields2));
				}
			}

			if (o.Payee == PayerPayeeType.Miscellaneous)
			{
				viewData.recipient.name = o.Contact;
			}

			viewData.fields.Add(new ViewData.Field { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });


			if (!string.IsNullOrWhiteSpace(o.Reference))
			{
				viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
			}

			// The table is built before the amount-in-words step, which reads its totals.
			viewData.table = GetTable(FileID, o, o.ShowTaxAmountColumn, true, false, o.HasLineNumber, false, false);


			if (o.PaidFrom != null)
			{
				Database data = ApplicationData.Get(FileID);

				BankOrCashAccount bankAndCashAccount = data.SingleOrDefault<BankOrCashAccount>(o.PaidFrom);
				if (bankAndCashAccount != null)
				{
					viewData.custom_fields.AddRange(GetCustomFields(typeof(BankOrCashAccount), bankAndCashAccount.CustomFields));
				}
			}

			if (o.TotalAmountInWords)
			{
				// Uses the last totals row labelled Total; without one, no amount-in-words field
				// is added.
				var totalSource = viewData.table.totals.LastOrDefault(x => x.label == Strings.Total);

				if (totalSource != null)
				{
					var total = "";
					CurrencyProvider currencyProvider = Currencies.GetCurrencyProvider(FileID);
					// The currency is taken from the paid-from account.
					Currency currencyRow = currencyProvider.Get(ApplicationData.Get(FileID).SingleOrDefault<BankOrCashAccount>(o.PaidFrom)?.Currency);

					if (currencyRow.GetPrefix() == "৳" || currencyRow.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
					{
						total += CustomFilters.spell_out_bengali(totalSource.number, currencyRow.GetDecimalPlaces(), true);
					}
					else if (currencyRow.GetPrefix() == "₹" || currencyRow.GetCode() == "INR")
					{
						total += CustomFilters.spell_out_rupees(totalSource.number) + " Rupees";
						// Paise are the last two digits of the amount in hundredths: 5.01 gives
						// 501 and remainder 1, so the text ends with "and One Paisa".
						Math.DivRem((long)(totalSource.number * 100), 100, out long paise);
						total += paise == 0 ? " Only" : 
							paise == 1 ? " and One Paisa" : 
							" and " + CustomFilters.spell_out_rupees(paise) + " Paise";
					}
					else
					{
						try
						{
							
							int fractionalDigits = currencyRow.GetDecimalPlaces();
							long denominator = 1;
							for (int i = 0; i < fractionalDigits; i++)
							{
								denominator *= 10;
							}

							var option = new WrittenNumber.Models.Option
							{
								Language = Languages.GetLanguage(),
								Currency = currencyRow.GetCode()
							};

							string number = ((long)totalSource.number).WrittenNumber(option);
							if (number.Length > 0)
							{
								number = char.ToUpper( number[0]) + number.Substring(1);
							}
							total += number;
							// With two decimal places, 12.34 gives a denominator of 100 and a
							// fraction of 34, so the words for 12 are followed by the And text and
							// "34/100 only".
							long fraction = (long)(totalSource.number * denominator) % denominator;
							if (fraction > 0)
							{
								total += ' ' + Strings.And + ' ' + fraction + "/1" + "".PadLeft(fractionalDigits, '0') + " only";
							}
							else
							{
								total += " only";
							}
						}
						catch (OverflowException ex)
						{
							// An overflow while converting or spelling the amount puts the
							// exception message in place of the words.
							total = ex.Message;
						}
					}
					viewData.custom_fields.Add(new ViewData.CustomField { label = Strings.TotalAmountInWords, text = total});
				}
			}

			return viewData;
		}

	}
}
