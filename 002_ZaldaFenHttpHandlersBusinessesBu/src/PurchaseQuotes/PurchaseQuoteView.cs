/*
 * Builds the printable view of a purchase quote and supplies its edit form, copy options, email
 * template and theme. GetViewData chooses a title, adds issue date and reference fields, and
 * builds the line table. It then fills the recipient and custom fields from the supplier. When
 * enabled, it also writes the total in words, using Bengali, Indian-rupee or general wording
 * according to the supplier's currency and the current language. Without a supplier the view stops
 * after the table.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.Extensions;
using static ZaldaFen.HttpHandlers.Businesses.Business.View;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseQuotes
{
    [ProtoContract]
    internal sealed class PurchaseQuoteView : View<PurchaseQuote>
    {
        protected override Form GetEditHandler()
        {
#pragma warning disable CS8625 // Cannot convert null literal to non-nullable reference type.
            // The edit form opens the same record, identified by FileID and Key.
            return new PurchaseQuoteForm() { FileID = FileID, Key = Key };
#pragma warning restore CS8625 // Cannot convert null literal to non-nullable reference type.
        }

        protected override CopyToOptions GetCopyToOptions()
        {
#pragma warning disable CS0618 // Type or member is obsolete
            return new CopyToOptions() { SalesAndPurchases = true };
#pragma warning restore CS0618 // Type or member is obsolete
        }

        protected override IEmailTemplate GetEmailTemplate()
        {
            // Single is used, so the file must hold exactly one purchase-quote email template.
            return TwoAccountsWebdotNet.ApplicationData.Get(FileID).Single<EmailTemplateForPurchaseQuote>();
        }

        protected override Guid GetTheme()
        {
            PurchaseQuote? purchaseQuote = TwoAccountsWebdotNet.ApplicationData.Get(FileID).SingleOrDefault<PurchaseQuote>(Key);

            // The custom theme is used only when the quote exists, its flag is set and a theme key
            // is present; otherwise Guid.Empty is returned.
            if (purchaseQuote is not null && purchaseQuote.HasPurchaseQuoteCustomTheme && purchaseQuote.PurchaseQuoteCustomTheme is not null)
            {
                return purchaseQuote.PurchaseQuoteCustomTheme.Value;
            }

            return Guid.Empty;
        }

        protected override ViewData GetViewData(PurchaseQuote o)
        {
            ViewData viewData = new();

            // Requests for quotation and ordinary quotes each have a default title, and a custom
            // title replaces it only when its option is on and the text is not blank.
            if (o.RequestForQuotation)
            {
                viewData.title = Strings.RequestForQuotation;

                if (o.RequestForQuotationCustomTitleOption && !string.IsNullOrWhiteSpace(o.RequestForQuotationCustomTitle))
                {
                    viewData.title = o.RequestForQuotationCustomTitle;
                }
            }
            else
            {
                viewData.title = Strings.PurchaseQuote;

                if (o.HasPurchaseQuoteCustomTitle && !string.IsNullOrWhiteSpace(o.PurchaseQuoteCustomTitle))
                {
                    viewData.title = o.PurchaseQuoteCustomTitle;
                }
            }

            viewData.reference = o.Reference;
            viewData.description = o.Description;

            viewData.fields.Add(new ViewData.Field() { label = Strings.IssueDate, text = o.Date.ToLocalShortDisplayString() });

            // The reference appears as a field only when it holds non-blank text.
            if (!string.IsNullOrWhiteSpace(o.Reference))
            {
                viewData.fields.Add(new ViewData.Field() { label = Strings.Reference, text = o.Reference });
            }

            Supplier? supplier = TwoAccountsWebdotNet.ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier);

            if (supplier is not null)
            {
                _ = supplier.Currency;
            }

            // The table is built before the supplier check, so the view still has lines and totals
            // when the supplier is missing.
            viewData.table = GetTable(FileID, o, o.ShowTaxAmountColumn, true, false, o.HasLineNumber);

#pragma warning disable CS8602 // Dereference of a possibly null reference.
            // Without a supplier there is no recipient, supplier custom fields or total in words.
            if (supplier is null)
            {
                return viewData;
            }
#pragma warning restore CS8602 // Dereference of a possibly null reference.

            viewData.recipient.code = supplier.Code;
            viewData.recipient.name = supplier.Name;
            viewData.recipient.address = supplier.Address;
            viewData.recipient.email = supplier.Email;

            viewData.custom_fields.AddRange(GetCustomFields(typeof(Supplier), supplier.CustomFields));
            viewData.custom_fields.AddRange(GetCustomFields2(typeof(Supplier), supplier.CustomFields2));

            if (o.TotalAmountInWords)
            {
                // If several totals share the Total label, the last one is used; if none matches,
                // nothing is written in words.
                ViewData.Total? total = viewData.table.totals.LastOrDefault(x => x.label == Strings.Total);

                if (total is not null)
                {
                    string text = string.Empty;

                    CurrencyProvider currencyProvider = Currencies.GetCurrencyProvider(FileID);
#pragma warning disable CS8604 // Possible null reference argument for parameter 'currency'.
                    Currency currency = currencyProvider.Get(supplier.Currency);
#pragma warning restore CS8604 // Possible null reference argument for parameter 'currency'.

                    // Bengali wording is chosen when any one of the taka prefix, the BDT code or
                    // the "bn" language matches, and this is checked before the rupee case.
                    if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                    {
                        text = CustomFilters.spell_out_bengali(total.number, currency.GetDecimalPlaces(), true);
                    }
                    else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
                    {
                        text += CustomFilters.spell_out_rupees(total.number) + " Rupees";

                        // Casting to long truncates, so 1234.56 gives 123456 % 100 = 56 paise,
                        // written as "and … Paise"; a fraction of exactly 1 gives "and One Paisa",
                        // and 0 gives "Only".
                        long paise = (long)(total.number * 100) % 100;

                        switch (paise)
                        {
                            case 0:
                                text += " Only";
                                break;
                            case 1:
                                text += " and One Paisa";
                                break;
                            default:
                                text += " and " + CustomFilters.spell_out_rupees(paise) + " Paise";
                                break;
                        }
                    }
                    else
                    {
                        try
                        {
                            // power is 10 raised to the currency's decimal places; two places give
                            // 100.
                            int decimalPlaces = currency.GetDecimalPlaces();
                            long power = 1;

                            for (int i = 0; i < decimalPlaces; i++)
                            {
                                power *= 10;
                            }

                            WrittenNumber.Models.Option option = new()
                            {
                                Language = Languages.GetLanguage(),
                                Currency = currency.GetCode()
                            };

                            // Only the whole part is spelled out, because the cast to long drops
                            // the fraction.
                            string words = WrittenNumber.NumberExtension.WrittenNumber((long)total.number, option);

                            if (words.Length > 0)
                            {
                                // The first letter is upper-cased; an empty result is left as it
                                // is.
                                words = char.ToUpper(words[0]) + words[1..];
                            }

                            text += words;

                            // With power 100, a total of 1234.56 gives 56, written as the
                            // localized "and" followed by "56/100 only". The denominator is "1"
                            // followed by decimalPlaces zeros.
                            long cents = ((long)(total.number * power)) % power;

                            if (cents > 0)
                            {
                                text += " " + Strings.And + " " + cents + "/1" + string.Empty.PadLeft(decimalPlaces, '0') + " only";
                            }
                            else
                            {
                                text = text + " only";
                            }
                        }
                        catch (System.OverflowException exception)
                        {
                            // Converting a decimal outside the long range throws
                            // OverflowException, and its message is shown in place of the words.
                            text = exception.Message;
                        }
                    }

                    // The wording is shown as a custom field labelled with the total-in-words
                    // label.
                    viewData.custom_fields.Add(new ViewData.CustomField() { label = Strings.TotalAmountInWords, text = text });
                }
            }

            return viewData;
        }
    }
}
