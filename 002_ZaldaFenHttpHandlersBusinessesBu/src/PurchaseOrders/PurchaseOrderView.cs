/*
 * Builds the display data for one purchase order: title, reference, issue date, line table,
 * supplier recipient and custom fields. When requested, it adds the total spelled out in words.
 * The wording is chosen by currency and language: Bengali, Indian rupees with paise, or a general
 * written-number library with a fraction. GetTheme returns the order's custom theme, or Guid.Empty
 * when none applies. When the supplier cannot be found, the view is returned with only the order
 * fields and the table.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using ZaldaFen.Extensions;
using WrittenNumber;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using PurchaseInvoice = TwoAccountsWebdotNet.Model.PurchaseInvoice;
using PurchaseOrder = TwoAccountsWebdotNet.Model.PurchaseOrder;
using Transaction = TwoAccountsWebdotNet.Model.Transaction;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders
{
    [ProtoContract]
    internal sealed class PurchaseOrderView : View<PurchaseOrder>
    {
        protected override Form GetEditHandler() => new PurchaseOrderForm() { FileID = FileID, Key = Key,  };

        protected override CopyToOptions GetCopyToOptions() => new CopyToOptions() { SalesAndPurchases = true, RecurringPurchaseOrders = true };

        protected override IEmailTemplate GetEmailTemplate() => ApplicationData.Get(FileID).Single<EmailTemplateForPurchaseOrder>();

        protected override Guid GetTheme()
        {
            var purchaseOrder = ApplicationData.Get(FileID).SingleOrDefault<PurchaseOrder>(Key);
            // Guid.Empty is returned when the order is missing, its custom theme flag is off, or
            // no theme value is set.
            return (purchaseOrder is not null && purchaseOrder.HasPurchaseOrderCustomTheme && purchaseOrder.PurchaseOrderCustomTheme.HasValue) ? purchaseOrder.PurchaseOrderCustomTheme.Value : Guid.Empty;
        }

        protected override ViewData GetViewData(PurchaseOrder o)
        {
            var viewData = new ViewData();
            viewData.title = Strings.PurchaseOrder;
            // The custom title replaces the default only when its flag is set and the text is
            // non-empty.
            if (o.HasPurchaseOrderCustomTitle && !string.IsNullOrEmpty(o.PurchaseOrderCustomTitle))
            {
                viewData.title = o.PurchaseOrderCustomTitle;
            }
            viewData.reference = o.Reference;
            viewData.description = o.Description;

            viewData.fields.Add(new ViewData.Field { label = Strings.IssueDate, text = o.Date.ToLocalShortDisplayString() });
            if (!string.IsNullOrWhiteSpace(o.Reference))
            {
                viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
            }
            var supplier = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier);

            // The table is built before the supplier check, so line items still appear when the
            // supplier is missing.
            viewData.table = GetTable(FileID, o, o.ShowTaxAmountColumn, true, false, o.HasLineNumber, false, false);
            if (supplier is null)
            {
                return viewData;
            }
            viewData.recipient.code = supplier.Code;
            viewData.recipient.name = supplier.Name;
            viewData.recipient.address = supplier.Address;
            viewData.recipient.email = supplier.Email;

            viewData.custom_fields.AddRange(GetCustomFields(typeof(Supplier), supplier.CustomFields));
            viewData.custom_fields.AddRange(GetCustomFields2(typeof(Supplier), supplier.CustomFields2));

            if (o.TotalAmountInWords)
            {
                // Uses the last totals entry labelled Total. If there is none, no amount in words
                // is added.
                var total = viewData.table.totals.LastOrDefault(x => x.label == Strings.Total);
                if (total is not null)
                {
                    string amount = string.Empty;
                    CurrencyProvider currencyProvider = Currencies.GetCurrencyProvider(FileID);
                    Currency currency = currencyProvider.Get(supplier.Currency);
                    // The Bengali branch is taken when the prefix, the code, or the current
                    // language matches. So language "bn" alone selects it, even for another
                    // currency.
                    if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
                    {
                        amount = CustomFilters.spell_out_bengali(total.number, currency.GetDecimalPlaces(), true);
                    }
                    else if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
                    {
                        amount += CustomFilters.spell_out_rupees(total.number) + " Rupees";

                        // Paise come from the truncated hundredths: 1234.56 gives 123456 % 100 =
                        // 56, which appends " and " plus the spelled 56 plus " Paise". 1234.00
                        // appends " Only", and exactly 1 uses the singular "Paisa".
                        long paisa = ((long)(total.number * 100)) % 100;
                        if (paisa == 0)
                        {
                            amount += " Only";

                        }
                        else if (paisa == 1)
                        {
                            amount += " and One Paisa";
                        }
                        else
                        {
                            amount += " and " + CustomFilters.spell_out_rupees(paisa) + " Paise";
                        }
                    }
                    else
                    {
                        try
                        {
                            var decimalPlaces = currency.GetDecimalPlaces();
                            long divisor = 1;
                            // divisor becomes 10 to the power of the currency's decimal places,
                            // for example 100 for two places and 1 for none.
                            for (int i = 0; i < decimalPlaces; i++)
                            {
                                divisor *= 10;
                            }

                            var option = new WrittenNumber.Models.Option
                            {
                                Language = Languages.GetLanguage(),
                                Currency = currency.GetCode(),
                            };

                            // Only the integer part is spelled, because the cast truncates. Its
                            // first letter is then capitalised.
                            var number = ((long)total.number).WrittenNumber(option);
                            if (number.Length > 0)
                            {
                                number = char.ToUpper(number[0]) + number.Substring(1);
                            }
                            amount += number;

                            // With two places, 1234.56 gives 123456 % 100 = 56, so the text gets "
                            // {And} 56/100 only". With zero places the divisor is 1, so the
                            // remainder is 0 and only " only" is appended.
                            var decimalValue = ((long)(total.number * divisor)) % divisor;
                            if (decimalValue > 0)
                            {
                                // The denominator is "1" followed by decimalPlaces zeros, for
                                // example "100" for two places.
                                amount += $" {Strings.And} {decimalValue}/1{string.Empty.PadLeft(decimalPlaces, '0')} only";
                            }
                            else
                            {
                                amount += " only";
                            }
                        }
                        catch (OverflowException ex)
                        {
                            amount = ex.Message;
                        }
                    }

                    viewData.custom_fields.Add(new ViewData.CustomField { label = Strings.TotalAmountInWords, text = amount });
                }
            }

            return viewData;
        }
    }
}
