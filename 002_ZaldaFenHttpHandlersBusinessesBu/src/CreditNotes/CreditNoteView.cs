/*
 * Supplies a credit note's display data to the shared View base: its title, summary fields,
 * recipient details, line table and an optional total amount written out in words. Every lookup
 * goes through ApplicationData.Get(FileID), and the inherited FileID and Key identify the business
 * file and the credit note. The remaining overrides supply the edit form, email template, copy-to
 * targets and theme that the base class uses alongside this data.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query;
using Sentry;
using System.Web;
using ZaldaFen.Extensions;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes
{
    [ProtoContract]
    internal sealed class CreditNoteView : View<Model.CreditNote>
    {
        protected override Form GetEditHandler()
        {
            // The edit form is handed the same FileID and Key so that it opens the credit note
            // being viewed.
            return new CreditNoteForm { FileID = FileID, Key = Key };
        }
        protected override Model.IEmailTemplate GetEmailTemplate()
        {
            return ApplicationData.Get(FileID).Single<Model.EmailTemplateForCreditNote>();
        }
        protected override View<Model.CreditNote>.CopyToOptions GetCopyToOptions()
        {
            // Only SalesAndPurchases is switched on among the copy-to options.
            return new View<Model.CreditNote>.CopyToOptions
            {
                SalesAndPurchases = true
            };
        }
        /// <summary>
        /// Returns Guid.Empty in three cases: the credit note is not found, its custom-theme flag
        /// is off, or the flag is on but no theme key is set.
        /// </summary>
        protected override Guid GetTheme()
        {
            Model.CreditNote o = ApplicationData.Get(FileID).SingleOrDefault<Model.CreditNote>(Key);
            if (o != null)
            {
                if (o.HasCreditNoteCustomTheme)
                {
                    Guid? key = o.CreditNoteCustomTheme;
                    if (key.HasValue)
                    {
                        return key.GetValueOrDefault();
                    }
                }
            }
            return Guid.Empty;
        }
        protected override View.ViewData GetViewData(Model.CreditNote o)
        {
            var viewData = new View.ViewData();
            // The title falls back to the generic credit note string, and a custom title replaces
            // it only when the flag is set and the text is not blank.
            viewData.title = Strings.CreditNote;
            if (o.HasCreditNoteCustomTitle)
                if (!string.IsNullOrWhiteSpace(o.CreditNoteCustomTitle))
                {
                    viewData.title = o.CreditNoteCustomTitle;
                }
            viewData.reference = o.Reference;
            // Early payment discount notes show a fixed description instead of the user-entered
            // one.
            if (o.Type == Model.Enums.CreditNoteType.EarlyPaymentDiscount)
            {
                viewData.description = Strings.EarlyPaymentDiscount;
            }
            else
            {
                viewData.description = o.Description;
            }
            // Tax codes that define their own non-blank credit note title; the first credit note
            // line using one of them overrides the title, even a custom title set on the note
            // itself.
            var l = ApplicationData.Get(FileID).OfType<Model.TaxCode>().Where(x => x.CustomCreditNoteTitle && false == string.IsNullOrWhiteSpace(x.CreditNoteTitle)).ToArray();
            var customCreditNoteTitleTaxCodeKeys = new HashSet<Guid>(l.Select(x => x.Key).ToArray());
            // The loop breaks after the first match, so only the earliest qualifying line decides
            // the title.
            foreach (var line in o.Lines.Where(x => x.TaxCode.HasValue && customCreditNoteTitleTaxCodeKeys.Contains(x.TaxCode.Value)))
            {
                viewData.title = l.First(x => x.Key == line.TaxCode.Value).CreditNoteTitle;
                break;
            }
            viewData.fields.Add(new View.ViewData.Field { label = Strings.IssueDate, text = o.IssueDate.ToLocalShortDisplayString() });
            if (!string.IsNullOrWhiteSpace(o.Reference))
                viewData.fields.Add(new View.ViewData.Field { label = Strings.Reference, text = o.Reference });
            if (o.SalesInvoice.HasValue)
            {
                // If the linked invoice no longer exists, the Invoice field is simply left out.
                SalesInvoice invoice = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>(o.SalesInvoice);
                if (invoice != null)
                    viewData.fields.Add(new View.ViewData.Field { label = Strings.Invoice, text = invoice.Reference });
            }
            if (o.Customer.HasValue)
            {
                Customer customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer.Value);
                if (customer != null)
                {
                    viewData.recipient.code = customer.Code;
                    viewData.recipient.name = customer.Name;
                    viewData.recipient.address = o.BillingAddress;
                    // The note's own billing address takes priority, and the customer's stored
                    // address is used only when the note's address is blank.
                    if (string.IsNullOrWhiteSpace(viewData.recipient.address)) viewData.recipient.address = customer.BillingAddress;
                    viewData.recipient.email = customer.Email;
                    viewData.custom_fields.AddRange(GetCustomFields(typeof(Model.Customer), customer.CustomFields));
                    viewData.custom_fields.AddRange(GetCustomFields2(typeof(Model.Customer), customer.CustomFields2));
                    var c = customer.Currency;
                }
            }
            viewData.table = View.GetTable(FileID, o, o.ShowTaxAmountColumn, showDispatched: true, false, o.HasLineNumber, false, false);
            if (o.TotalAmountInWords)
            {
                // Takes the last totals row labelled Total, so that row's amount is the one
                // spelled out; without such a row no words field is added.
                var total = viewData.table.totals.LastOrDefault(x => x.label == Strings.Total);
                if (total is not null)
                {
                    string total_amount_in_words = string.Empty;
                    CurrencyProvider currencyProvider = Currencies.GetCurrencyProvider(FileID);
                    var currency = currencyProvider.Get(ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer)?.Currency);
                    // This Bengali check runs before the rupee check, so an INR note still takes
                    // this branch when the UI language is "bn".
                    if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                    {
                        //bn-BD
                        total_amount_in_words = CustomFilters.spell_out_bengali(total.number, currency.GetDecimalPlaces(), true);
                    }
                    else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
                    {
                        total_amount_in_words += CustomFilters.spell_out_rupees(total.number) + " Rupees";
                        // Paise come from the hundredths digits: 12.05 becomes 1205, and 1205 %
                        // 100 = 5, so the words end with " and " plus the spelled-out 5 and "
                        // Paise".
                        decimal total_decimal = (total.number * 100);
                        long total_long = (long)total_decimal;
                        long paise = total_long % 100;
                        // Zero paise adds " Only", and exactly one paisa takes the singular
                        // wording.
                        if (paise == 0)
                        { total_amount_in_words = total_amount_in_words + " Only"; }
                        else if (paise == 1)
                        { total_amount_in_words = total_amount_in_words + " and One Paisa"; }
                        else { total_amount_in_words = total_amount_in_words + " and " + CustomFilters.spell_out_rupees(paise) + " Paise"; }
                    }
                    else
                    {
                        try
                        {
                            var decimalPlaces = currency.GetDecimalPlaces();
                            // Builds 10 raised to the currency's decimal places, e.g. 100 for two
                            // places or 1 for none.
                            long minorUnitMultiplier = 1;
                            for (var i = 0; i < decimalPlaces; i++)
                            {
                                minorUnitMultiplier *= 10;
                            }
                            var option = new WrittenNumber.Models.Option { Language = Languages.GetLanguage(), Currency = currency.GetCode() };
                            // The cast drops the fraction, so only the whole part is written in
                            // words: 12.34 is written as twelve.
                            var written = WrittenNumber.NumberExtension.WrittenNumber((long)total.number, option);
                            if (written.Length > 0)
                                written = char.ToUpper(written[0]) + written.Substring(1);

                            total_amount_in_words += written;
                            // Takes the minor units as a fraction: 12.34 with two places gives
                            // 1234 % 100 = 34, written as "and 34/100 only". With zero places the
                            // multiplier is 1, units is always 0, and only " only" is appended.
                            var units = (long)(total.number * minorUnitMultiplier) % minorUnitMultiplier;
                            if (units > 0)
                                total_amount_in_words = total_amount_in_words + " " + Strings.And + " " + units.ToString() + "/1" + string.Empty.PadLeft(decimalPlaces, '0') + " only";
                            else
                                total_amount_in_words += " only";
                        }
                        catch (OverflowException ex)
                        {
                            // On overflow, the exception message is shown in place of the words.
                            total_amount_in_words = ex.Message;
                        }
                    }
                    // The words are shown as a custom field, not inside the totals table.
                    viewData.custom_fields.Add(new View.ViewData.CustomField
                    {
                        label = Strings.TotalAmountInWords,
                        text = total_amount_in_words
                    });
                }
            }
            return viewData;
        }
    }
}
