/*
 * Builds the display data for a single sales quote. Small overrides supply the email template, the
 * edit form, the copy-to targets and an optional custom theme. GetViewData builds the title,
 * header fields, line table and recipient from the quote and its customer, reading the database
 * through ApplicationData by FileID. When the quote asks for the total in words, the Total row of
 * the table is spelled out by one of three branches, chosen by currency or language.
 */
using ProtoBuf;
using WrittenNumber;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;

[ProtoContract]
sealed class SalesQuoteView : View<SalesQuote>
{
    protected override IEmailTemplate GetEmailTemplate()
    {
        return ApplicationData.Get(FileID).Single<EmailTemplateForSalesQuote>();
    }

    protected override Form? GetEditHandler()
    {
        // The edit form is pointed at the same file and record key as this view.
        return new SalesQuoteForm { FileID = FileID, Key = Key };
    }

    protected override CopyToOptions GetCopyToOptions()
    {
        // Only the sales-and-purchases and recurring-sales-quotes targets are switched on here;
        // every other CopyToOptions flag keeps its default.
        var options = new CopyToOptions();

        options.SalesAndPurchases = true;
        options.RecurringSalesQuotes = true;

        return options;
    }

    protected override Guid GetTheme()
    {
        var salesQuote = ApplicationData.Get(FileID).SingleOrDefault<SalesQuote>(Key);

        // A custom theme applies only when the quote exists, its flag is set and a value is
        // present; otherwise Guid.Empty is returned.
        if (salesQuote is not null && salesQuote.HasSalesQuoteCustomTheme && salesQuote.SalesQuoteCustomTheme.HasValue)
        {
            return salesQuote.SalesQuoteCustomTheme.Value;
        }

        return Guid.Empty;
    }

    protected override ViewData GetViewData(SalesQuote o)
    {
        var viewData = new ViewData();

        viewData.title = Strings.Quote;

        // The custom title replaces the default only when the flag is on and the text is
        // non-empty; a whitespace-only title still replaces it.
        if (o.HasSalesQuoteCustomTitle && !string.IsNullOrEmpty(o.SalesQuoteCustomTitle))
        {
            viewData.title = o.SalesQuoteCustomTitle;
        }

        viewData.reference = o.Reference;
        viewData.description = o.Description;

        viewData.fields.Add(new ViewData.Field { label = Strings.IssueDate, text = o.IssueDate.ToLocalShortDisplayString() });

        if (o.GetExpiryDate().HasValue)
        {
            viewData.fields.Add(new ViewData.Field { label = Strings.ExpiryDate, text = o.GetExpiryDate()!.Value.ToLocalShortDisplayString() });
        }

        if (string.IsNullOrWhiteSpace(o.Reference) == false)
        {
            viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
        }

        var customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer);

        var currency = customer?.Currency;

        var show_line_amounts = true;

        // Line amounts are hidden only when all three conditions hold. For example, a quote with
        // tax-inclusive amounts and a hidden total still shows line amounts.
        if ((o.AmountsIncludeTax == false) && (o.ShowTaxAmountColumn == false) && (o.HideTotalAmount == true))
        {
            show_line_amounts = false;
        }

        viewData.table = GetTable(FileID, o, o.ShowTaxAmountColumn, show_line_amounts, false, o.HasLineNumber, true, o.ShowItemImages);

        // Hiding the total swaps in a fresh Totals object and clears the total flag on every
        // column.
        if (o.HideTotalAmount)
        {
            // Pass nothing
            viewData.table.totals = new Totals();

            // Hide total row and total column
            foreach (var column in viewData.table.columns)
            {
                column.total = false;
            }
        }

        // The address is set before the customer check, so a quote whose customer cannot be found
        // still shows its billing address; the early return then skips code, name, email and
        // custom fields.
        viewData.recipient.address = o.BillingAddress;

        if (customer is null)
        {
            return viewData;
        }

        viewData.recipient.code = customer.Code;
        viewData.recipient.name = customer.Name;
        viewData.recipient.address = o.BillingAddress;

        // Falls back to the customer's billing address when the quote's own address is null, empty
        // or whitespace.
        if (string.IsNullOrWhiteSpace(viewData.recipient.address))
        {
            viewData.recipient.address = customer.BillingAddress;
        }

        viewData.recipient.email = customer.Email;

        viewData.custom_fields.AddRange(GetCustomFields(typeof(Customer), customer.CustomFields));
        viewData.custom_fields.AddRange(GetCustomFields2(typeof(Customer), customer.CustomFields2));

        if (o.TotalAmountInWords)
        {
            // Get total
            var total = viewData.table.totals.LastOrDefault(x => x.label == Strings.Total);

            if (total is not null)
            {
                string amount_in_words = string.Empty;

                var currencyProvider = Currencies.GetCurrencyProvider(FileID);

                var custom_currency = currencyProvider.Get(currency);

                // The Bengali branch is tested before the rupee branch, so a rupee quote viewed
                // with the Bengali language still takes this path.
                if (custom_currency.GetPrefix() == "৳" || custom_currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                {
                    amount_in_words = total.number.spell_out_bengali(custom_currency.GetDecimalPlaces(), true)!;
                }
                else if (custom_currency.GetPrefix() == "₹" || custom_currency.GetCode() == "INR")
                {
                    amount_in_words += total.number.spell_out_rupees() + " Rupees";

                    long paise;
                    // The amount in hundredths is truncated, and its remainder by 100 gives the
                    // paise. For example, 1234.56 becomes 123456, leaving 56 paise, which are
                    // spelled out before " Paise".
                    Math.DivRem((long)(total.number * 100), 100, out paise);

                    switch (paise)
                    {
                        case 0:
                            amount_in_words += " Only";
                            break;

                        case 1:
                            amount_in_words += " and One Paisa";
                            break;
                    
                        default:
                            amount_in_words += " and " + ((decimal)paise).spell_out_rupees() + " Paise";
                            break;
                    }
                }
                else
                {
                    try
                    {
                        var decimalPlaces = custom_currency.GetDecimalPlaces();

                        long divisor = 1;

                        // divisor is 10 raised to the currency's decimal places; for example, 2
                        // places gives 100.
                        for (var i = 0; i < decimalPlaces; i++)
                        {
                            divisor *= 10;
                        }

                        var option = new WrittenNumber.Models.Option
                        {
                            Language = Languages.GetLanguage(),
                            Currency = custom_currency.GetCode()
                        };

                        string wholePart = ((long)total.number).WrittenNumber(option);

                        // Capitalize the first letter
                        if (wholePart.Length > 0)
                        {
                            wholePart = char.ToUpper(wholePart[0]) + wholePart.Substring(1);
                        }

                        amount_in_words += wholePart;

                        // Calculate decimal part
                        long decimalPart = ((long)(total.number * divisor)) % divisor;

                        // Only append if decimal part is greater than zero
                        if (decimalPart > 0)
                        {
                            string decimalPartInWords = $"{Strings.And} {decimalPart}/1{string.Empty.PadLeft(decimalPlaces, '0')} only";
                            amount_in_words += $" {decimalPartInWords}";
                        }
                        else
                        {
                            amount_in_words += " only";
                        }
                    }
                    catch (OverflowException ex)
                    {
                        amount_in_words = ex.Message;
                    }
                }

                viewData.custom_fields.Add(new ViewData.CustomField { label = Strings.TotalAmountInWords, text = amount_in_words });
            }
        }

        return viewData;
    }
}
