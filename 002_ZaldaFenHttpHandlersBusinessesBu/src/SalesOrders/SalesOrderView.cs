/*
 * Builds the printable or emailable view of a single sales order. It resolves the order's customer
 * and linked quote from the same file, fills the title, fields, line table and recipient, and adds
 * the customer's custom fields. When the order asks for it, it also adds the total amount in
 * words. The wording uses Bengali, Indian rupee or generic written-number rules depending on the
 * customer's currency and the UI language.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using Globalization = TwoAccountsWebdotNet.Globalization;
using Query = TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders
{
    [ProtoContract]
    sealed class SalesOrderView : View<SalesOrder>
    {
        protected override IEmailTemplate GetEmailTemplate()
        {
            return ApplicationData.Get(FileID).Single<EmailTemplateForSalesOrder>();
        }

        protected override Form GetEditHandler()
        {
            return new SalesOrderForm { FileID = FileID, Key = Key };
        }

        protected override CopyToOptions GetCopyToOptions()
        {
            return new CopyToOptions { SalesAndPurchases = true, RecurringSalesOrders = true };
        }


        /// <summary>
        /// Guid.Empty is returned unless the order both enables a custom theme and has a theme
        /// value set.
        /// </summary>
        protected override Guid GetTheme()
        {
            var o = ApplicationData.Get(FileID).SingleOrDefault<SalesOrder>(Key);
            return o != null && o.HasSalesOrderCustomTheme && o.SalesOrderCustomTheme.HasValue ? o.SalesOrderCustomTheme.Value : Guid.Empty;
        }

        protected override ViewData GetViewData(SalesOrder o)
        {
            var vd = new ViewData();

            vd.title = Globalization.Strings.SalesOrder;
            // A custom title replaces the default only when its flag is on and the text is
            // non-empty.
            if (o.HasSalesOrderCustomTitle && !string.IsNullOrEmpty(o.SalesOrderCustomTitle))
            {
                vd.title = o.SalesOrderCustomTitle;
            }
            vd.reference = o.Reference;
            vd.description = o.Description;

            vd.fields.Add(new ViewData.Field { label = Globalization.Strings.IssueDate, text = o.Date.ToLocalShortDisplayString() });
            if (!string.IsNullOrWhiteSpace(o.Reference))
                vd.fields.Add(new ViewData.Field { label = Globalization.Strings.Reference, text = o.Reference });

            // The quote number field is added only when the customer resolves. An order whose
            // customer is missing shows no quote even if one is linked.
            var c = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer);
            if (c != null)
            {
                var quote = ApplicationData.Get(FileID).SingleOrDefault<SalesQuote>(o.SalesQuote);
                if (quote != null)
                {
                    vd.fields.Add(new ViewData.Field { label = Globalization.Strings.QuoteNumber, text = quote.GetName() });
                }
            }

            vd.table = View.GetTable(FileID, o, o.ShowTaxAmountColumn, true, false, o.HasLineNumber, true, o.ShowItemImages);

            if (c != null)
            {
                vd.recipient.code = c.Code;
                vd.recipient.name = c.Name;
                vd.recipient.address = o.BillingAddress;
                // A blank or whitespace billing address on the order falls back to the customer's
                // stored billing address.
                if (string.IsNullOrWhiteSpace(vd.recipient.address)) vd.recipient.address = c.BillingAddress;
                vd.recipient.email = c.Email;

                vd.custom_fields.AddRange(GetCustomFields(typeof(Customer), c.CustomFields));
                vd.custom_fields.AddRange(GetCustomFields2(typeof(Customer), c.CustomFields2));

                if (o.TotalAmountInWords)
                {
                    // Looks for the last totals entry labelled with the localized Total string. If
                    // there is none, no words are added.
                    var total = vd.table.totals.LastOrDefault(x => x.label == Globalization.Strings.Total);
                    if (total != null)
                    {
                        var s = string.Empty;

                        var p = Query.Currencies.GetCurrencyProvider(FileID);
                        var currency = p.Get(c.Currency);

                        // The Bengali branch wins whenever the UI language is "bn", whatever the
                        // currency. It also wins for a taka prefix or BDT code, so it takes
                        // precedence over the rupee check below.
                        if (currency.GetPrefix() == ("৳") || (currency.GetCode() == ("BDT")) || (Globalization.Languages.GetLanguage() == "bn"))
                        {
                            s = ZaldaFen.Extensions.CustomFilters.spell_out_bengali(total.number, currency.GetDecimalPlaces(), true);
                        }
                        else if (currency.GetPrefix() == ("₹") || (currency.GetCode() == ("INR")))
                        {
                            s += ZaldaFen.Extensions.CustomFilters.spell_out_rupees(total.number) + " Rupees";
                            long paise;
                            // The paise are the last two digits of the total in hundredths. For a
                            // total of 1234.56, the value 123456 gives a remainder of 56, which is
                            // spelled out followed by " Paise". Zero gives " Only" and one gives
                            // the singular " One Paisa".
                            Math.DivRem((long)(total.number * 100), 100, out paise);
                            switch (paise)
                            {
                                case 0:
                                    s = s + " Only";
                                    break;
                                case 1:
                                    s = s + " and One Paisa";
                                    break;
                                default:
                                    s = s + " and " + ZaldaFen.Extensions.CustomFilters.spell_out_rupees(paise) + " Paise";
                                    break;
                            }
                        }
                        else
                        {
                            try
                            {
                                var decimalPlaces = currency.GetDecimalPlaces();
                                // pl becomes 10 to the power of the currency's decimal places, for
                                // example 100 for two places.
                                var pl = 1L;
                                for (var i = 0; i < decimalPlaces; i++)
                                {
                                    pl *= 10;
                                }

                                var options = new WrittenNumber.Models.Option() { Language = Globalization.Languages.GetLanguage(), Currency = currency.GetCode() };
                                // Only the integer part of the total is written out here, with its
                                // first letter capitalised afterwards. The fraction is appended
                                // separately below.
                                var writtenNumber = WrittenNumber.NumberExtension.WrittenNumber((long)total.number, options);
                                if (writtenNumber.Length > 0)
                                {
                                    var c2 = Char.ToUpper(writtenNumber[0]);
                                    writtenNumber = c2 + writtenNumber.Substring(1);
                                }
                                
                                s += writtenNumber;

                                // The fraction is shown as a numerator over pl. With two decimal
                                // places and a total of 12.34, the value 1234 % 100 gives 34,
                                // producing " and 34/100 only". The denominator text is "1"
                                // followed by decimalPlaces zeros.
                                var remainder = (long)(total.number * pl) % pl;

                                if (remainder > 0)
                                {
                                    s = s + " " + Globalization.Strings.And + " " + remainder + "/1" + string.Empty.PadLeft(decimalPlaces, '0') + " only";
                                }
                                else
                                {
                                    s = s + " only";
                                }
                            }
                            catch (OverflowException e)
                            {
                                // A total too large to convert to long throws OverflowException,
                                // and its message is shown in place of the words.
                                s = e.Message;
                            }
                        }

                        vd.custom_fields.Add(new ViewData.CustomField { label = Globalization.Strings.TotalAmountInWords, text = s });
                    }
                }
            }

            return vd;
        }
    }

}
