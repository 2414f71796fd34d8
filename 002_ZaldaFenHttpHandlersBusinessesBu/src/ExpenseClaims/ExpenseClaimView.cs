/*
 * Renders an expense claim as printable view data: date, reference, description, the recipient who
 * paid, the item table without amounts or outstanding balance, an optional payee and, when the
 * claim asks for it, the total written out in words. The words depend on currency and language.
 * They come from a Bengali speller, an Indian rupee and paise form, or the WrittenNumber library
 * for everything else.
 */
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.ExpenseClaims
{
    [ProtoContract]
    internal sealed class ExpenseClaimView : View<ExpenseClaim>
    {
        protected override Form GetEditHandler() => new ExpenseClaimForm() { FileID = FileID, Key = Key };

        /// <summary>
        /// A theme is returned only when the claim exists, has CustomTheme set and carries a Theme
        /// value; otherwise the method returns Guid.Empty.
        /// </summary>
        protected override Guid GetTheme()
        {
            var o = ApplicationData.Get(FileID).SingleOrDefault<ExpenseClaim>(Key);
            return o != null && o.CustomTheme && o.Theme.HasValue ? o.Theme.Value : Guid.Empty;
        }

        protected override ViewData GetViewData(ExpenseClaim o)
        {
            var view = new ViewData();
            view.title = Strings.ExpenseClaim;
            view.reference = o.Reference;
            view.description = o.Description;
            view.fields.Add(new ViewData.Field() { label = Strings.Date, text = o.Date.ToLocalShortDisplayString() });
            if (!string.IsNullOrWhiteSpace(o.Reference))
                view.fields.Add(new ViewData.Field() { label = Strings.Reference, text = o.Reference });
            // PaidBy is tried in turn as an employee, a capital account and an expense-claims
            // payer. A later match overwrites the name, and only an employee match fills in
            // address and email.
            var employee = ApplicationData.Get(FileID).SingleOrDefault<Employee>(o.PaidBy);
            if (employee != null)
            {
                view.recipient.name = employee.Name;
                view.recipient.address = employee.Address;
                view.recipient.email = employee.Email;
            }
            var capitalAccount = ApplicationData.Get(FileID).SingleOrDefault<CapitalAccount>(o.PaidBy);
            if (capitalAccount != null)
                view.recipient.name = capitalAccount.Name;
            var payer = ApplicationData.Get(FileID).SingleOrDefault<ExpenseClaimsPayer>(o.PaidBy);
            if (payer != null)
                view.recipient.name = payer.Name;
            view.table = GetTable(FileID, o, showTaxAmountColumn: o.ShowTaxAmountColumn, showQtyAmounts: true,
                showAmounts: false, showOutstanding: false, showBarcode: false, showUnits: false);
            if (!string.IsNullOrWhiteSpace(o.Payee))
                view.custom_fields.Add(new ViewData.CustomField() { label = Strings.Payee, text = o.Payee });
            if (o.TotalAmountInWords)
            {
                // The last totals line labelled Total is used; if the table has none, no words
                // field is added.
                var total = view.table.totals.LastOrDefault(x => x.label == Strings.Total);
                if (total != null)
                {
                    string totalAmountInWords = string.Empty;
                    var currencyProvider = Currencies.GetCurrencyProvider(FileID);
                    var currency = currencyProvider.Get(o.Currency);
                    // The Bengali speller wins whenever the currency has the ৳ prefix or BDT code,
                    // or the interface language is bn, even when the currency is something else.
                    if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                        totalAmountInWords = CustomFilters.spell_out_bengali(total.number, currency.GetDecimalPlaces(), true);
                    else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
                    {
                        totalAmountInWords += CustomFilters.spell_out_rupees(total.number) + " Rupees";

                        // Paise are the first two decimals, truncated: 12.05 gives 1205 mod 100 =
                        // 5, which is appended as " and ", the spelled count and "Paise". A value
                        // of 1 uses the singular "Paisa", and 0 adds "Only".
                        var paisa = (long)(total.number * 100) % 100;
                        totalAmountInWords = paisa switch
                        {
                            0 => totalAmountInWords + " Only",
                            1 => totalAmountInWords + " and One Paisa",
                            _ => totalAmountInWords + " and " + CustomFilters.spell_out_rupees(paisa) + " Paise"
                        };
                    }
                    else
                    {
                        try
                        {
                            // modFactor is 10 raised to the currency's decimal places, for example
                            // 100 for two.
                            var decimals = currency.GetDecimalPlaces();
                            long modFactor = 1;
                            for (int p = 0; p < decimals; p++)
                                modFactor *= 10;
                            var options = new WrittenNumber.Models.Option() { Language = Languages.GetLanguage(), Currency = currency.GetCode() };
                            // Only the whole part is spelled, because the cast drops any fraction.
                            var words = WrittenNumber.NumberExtension.WrittenNumber((long)total.number, options);
                            {
                                // Capitalize the first character
                                if (words.Length > 0)
                                    words = char.ToUpper(words[0]) + words[1..];
                            }
                            totalAmountInWords += words;
                            // The fraction is written as a numeric ratio with the localized And:
                            // 12.25 with two decimals gives 25 and the text " and 25/100 only".
                            long modWords = ((long)((total.number) * modFactor) % modFactor);
                            if (modWords > 0)
                                totalAmountInWords = totalAmountInWords + " " + Strings.And + " " + modWords + "/1" + string.Empty.PadLeft(decimals, '0') + " only";
                            else totalAmountInWords += " only";
                        }
                        catch (OverflowException exception)
                        {
                            // If the conversion overflows, its message becomes the words text, so
                            // the rest of the view still renders.
                            totalAmountInWords = exception.Message;
                        }
                    }
                    view.custom_fields.Add(new ViewData.CustomField() { label = Strings.TotalAmountInWords, text = totalAmountInWords });
                }
            }
            return view;
        }
    }
}
