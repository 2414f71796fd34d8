using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;

/// <summary>
/// A sales invoice as it prints, as the quote's and order's views print theirs: its dates, its
/// customer, its lines with their tax and the totals, and the total in words when the invoice
/// asks for it. A tax code with its own sales invoice title names the document.
/// </summary>
[ProtoContract]
internal sealed class SalesInvoiceView : View<SalesInvoice>
{
    protected override Form GetEditHandler() => new SalesInvoiceForm { FileID = FileID, Key = Key };

    protected override CopyToOptions GetCopyToOptions() => new() { SalesAndPurchases = true, RecurringSalesInvoices = true };

    protected override Guid GetTheme()
    {
        var o = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>(Key);
        return o != null && o.HasSalesInvoiceCustomTheme && o.SalesInvoiceCustomTheme.HasValue ? o.SalesInvoiceCustomTheme.Value : Guid.Empty;
    }

    protected override ViewData GetViewData(SalesInvoice o)
    {
        var database = ApplicationData.Get(FileID);
        var viewData = new ViewData { title = Strings.SalesInvoice, reference = o.Reference, description = o.Description };
        var titled = database.OfType<TaxCode>().Where(x => x.CustomSalesInvoiceTitle && !string.IsNullOrWhiteSpace(x.SalesInvoiceTitle)).ToArray();
        if ((o.Lines ?? []).FirstOrDefault(x => x?.TaxCode != null && titled.Any(y => y.Key == x.TaxCode)) is { } line)
            viewData.title = titled.First(x => x.Key == line.TaxCode).SalesInvoiceTitle;
        viewData.fields.Add(new ViewData.Field { label = Strings.IssueDate, text = o.IssueDate.ToLocalShortDisplayString() });
        viewData.fields.Add(new ViewData.Field { label = Strings.DueDate, text = o.GetDueDate().ToLocalShortDisplayString() });
        if (!string.IsNullOrWhiteSpace(o.Reference))
            viewData.fields.Add(new ViewData.Field { label = Strings.Reference, text = o.Reference });
        var order = database.SingleOrDefault<SalesOrder>(o.SalesOrder)?.GetName() ?? o.OrderNumber;
        if (!string.IsNullOrWhiteSpace(order))
            viewData.fields.Add(new ViewData.Field { label = Strings.OrderNumber, text = order });
        viewData.table = GetTable(FileID, o, o.ShowTaxAmountColumn, true, o.ShowItemImages, o.HasLineNumber);
        if (database.SingleOrDefault<Customer>(o.Customer) is { } customer)
        {
            viewData.recipient.code = customer.Code;
            viewData.recipient.name = customer.Name;
            viewData.recipient.address = string.IsNullOrWhiteSpace(o.BillingAddress) ? customer.BillingAddress : o.BillingAddress;
            viewData.recipient.email = customer.Email;
            viewData.custom_fields.AddRange(GetCustomFields(typeof(Customer), customer.CustomFields));
            viewData.custom_fields.AddRange(GetCustomFields2(typeof(Customer), customer.CustomFields2));
        }
        if (o.TotalAmountInWords && viewData.table.totals.LastOrDefault(x => x.label == Strings.Total)?.number is decimal total)
            viewData.custom_fields.Add(new ViewData.CustomField { label = Strings.TotalAmountInWords, text = InWords(total, database.SingleOrDefault<Customer>(o.Customer)?.Currency) });
        return viewData;
    }

    /// <summary>
    /// The total in words, as the other documents write it: in Bengali for taka or the Bengali
    /// language, in the Indian way with paise for rupees, else the whole part in words of the
    /// language and the rest as a fraction ("… and 50/100 only").
    /// </summary>
    string InWords(decimal total, Guid? currencyKey)
    {
        var currency = Currencies.GetCurrencyProvider(FileID).Get(currencyKey);
        if (currency.GetPrefix() == "৳" || currency.GetCode() == "BDT" || Languages.GetLanguage() == "bn")
            return total.spell_out_bengali(currency.GetDecimalPlaces(), true);
        if (currency.GetPrefix() == "₹" || currency.GetCode() == "INR")
        {
            var paise = (long)(total * 100) % 100;
            return total.spell_out_rupees() + " Rupees" + (paise == 0 ? " Only" : paise == 1 ? " and One Paisa" : " and " + ((decimal)paise).spell_out_rupees() + " Paise");
        }
        try
        {
            var places = currency.GetDecimalPlaces();
            var divisor = (long)Math.Pow(10, places);
            var words = WrittenNumber.NumberExtension.WrittenNumber((long)total, new WrittenNumber.Models.Option { Language = Languages.GetLanguage(), Currency = currency.GetCode() });
            if (words.Length > 0)
                words = char.ToUpper(words[0]) + words[1..];
            var fraction = (long)(total * divisor) % divisor;
            return words + (fraction > 0 ? $" {Strings.And} {fraction}/1{string.Empty.PadLeft(places, '0')} only" : " only");
        }
        catch (OverflowException ex)
        {
            return ex.Message;
        }
    }
}
