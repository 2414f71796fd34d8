/*
 * Drives the purchase pages end to end against a shared test server, each test in a fresh business
 * seeded with an Office expenses account and a 10% tax code. Records are created by posting JSON
 * to form handlers and read back with ApplicationData. Outcomes are checked on the pages the
 * server renders. Pages are reached as a user would reach them: a list page is fetched, its links
 * are pulled out with Links, and the one whose path (query dropped) names the wanted page is
 * followed. Forms that copy from another record are submitted with the JSON they were prefilled
 * with, taken from the page by FormJson.
 */
using System.Net;
using System.Text.Json;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.DebitNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;
using ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseQuotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringPurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

/// <summary>The purchase pages as a user works them, in one business each.</summary>
[Collection(nameof(Server))]
public class PurchasesTests(Server server)
{
    // The tests give a business its accounts and tax codes as data.
    readonly ProfitAndLossStatementAccount expenses = new() { Key = Guid.NewGuid(), Name = "Office expenses" };
    /// <summary>
    /// A custom rate of 10 makes every taxed line in these tests add 10% of its amount as tax.
    /// </summary>
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 10 };

    /// <summary>
    /// The account and tax code are written straight into the new business's data, so the forms
    /// saved later can refer to their keys.
    /// </summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        ApplicationData.Process(business, [expenses, vat]);
        return business;
    }

    /// <summary>
    /// Every form save goes through the server helper, so a document is stored just as a submitted
    /// form would store it.
    /// </summary>
    Task<HttpResponseMessage> Save(HttpFramework.HttpHandler form, string json) => server.Save(form, json);

    /// <summary>
    /// The supplier is found again by name with Single, so each name may be used only once per
    /// business.
    /// </summary>
    async Task<Supplier> NewSupplier(string business, string name)
    {
        // Only the name is sent; the rest of the supplier record is left to the form's defaults.
        await Save(new SupplierForm { FileID = business }, $"{{\"Name\":\"{name}\"}}");
        return ApplicationData.Get(business).OfType<Supplier>().Single(x => x.Name == name);
    }

    /// <summary>Two lines on Office expenses, 2 × 50 taxed at 10% and 30 untaxed: 130 and 10 of tax, 140 in all.</summary>
    const string Lines = "\"Lines\":[{{\"Account\":\"{0}\",\"LineDescription\":\"Paper\",\"Qty\":2,\"PurchaseUnitPrice\":50,\"TaxCode\":\"{1}\"}},{{\"Account\":\"{0}\",\"LineDescription\":\"Delivery\",\"PurchaseUnitPrice\":30}}]";

    /// <summary>
    /// The invoice is read back by reference with Single, so references must be unique within a
    /// business. Any extra text in more is spliced in after TotalAmountInWords and must start with
    /// a comma.
    /// </summary>
    async Task<PurchaseInvoice> NewInvoice(string business, Supplier supplier, string reference, string more = "")
    {
        // Lines is a composite format string: {0} takes the expense account key, {1} the tax code
        // key, and each doubled brace becomes one literal brace.
        await Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"{reference}\",\"TotalAmountInWords\":true{more},"
            + string.Format(Lines, expenses.Key, vat.Key) + "}");
        return ApplicationData.Get(business).OfType<PurchaseInvoice>().Single(x => x.Reference == reference);
    }

    /// <summary>A debit note for 20 and its 10% tax on that invoice, or for an untaxed amount.</summary>
    Task NewDebitNote(string business, Supplier supplier, PurchaseInvoice invoice, decimal amount = 20, bool taxed = true) =>
        Save(new DebitNoteForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\",\"IssueDate\":\"2026-01-20\",\"Reference\":\"DN-1\",\"Lines\":["
            + $"{{\"Account\":\"{expenses.Key}\",\"LineDescription\":\"Returned\",\"PurchaseUnitPrice\":{amount}" + (taxed ? $",\"TaxCode\":\"{vat.Key}\"" : "") + "}]}");

    /// <summary>
    /// Drops the query string, so links are compared by route alone; for example
    /// "/purchase-invoice-view?FileID=x" gives "/purchase-invoice-view".
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>
    /// Takes every double-quoted href value and HTML-decodes it, turning "&amp;amp;" back into
    /// "&amp;" so the URL can be requested as is.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>The JSON record a form starts with, as the browser gets it.</summary>
    async Task<string> FormJson(string url) =>
        Regex.Unescape(Regex.Match(await server.Client.GetStringAsync(url), @"JSON\.parse\(""(.*?)""\)").Groups[1].Value);

    /// <summary>
    /// Checks what a printed quote, order or invoice built from Lines must show: a subtotal row, a
    /// 10.00 tax row, a 140.00 total, and the total in words, since TotalAmountInWords is set.
    /// </summary>
    static void AssertPrintsTotals(string page)
    {
        Assert.Contains(">Subtotal</td>", page);
        Assert.Matches(@">VAT 10%</td><td[^>]*>10\.00<", page);
        Assert.Matches(@">Total</td><td[^>]*>140\.00<", page);
        Assert.Contains("One hundred forty only", page);
    }

    /// <summary>
    /// Checks that the suppliers list can be reached from the business's start page and shows what
    /// is owed to each supplier.
    /// </summary>
    [Fact]
    public async Task ASupplierIsCreatedAndListedWithWhatIsOwedToIt()
    {
        var business = await NewBusiness();
        var list = new Suppliers { FileID = business }.ToUrl();
        // The start page must link to the suppliers list; links are compared by path because their
        // queries may differ.
        Assert.Contains(Path(list), Links(await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl())).Select(Path));
        var supplier = await NewSupplier(business, "Paper Co");
        await NewInvoice(business, supplier, "INV-1");
        var page = await server.Client.GetStringAsync(list);
        Assert.Contains("Paper Co", page);
        // The suppliers list shows the amount owed without decimals: 140 for the one invoice.
        Assert.Contains(">140<", page);
    }

    [Fact]
    public async Task AQuoteBecomesAnOrderThenAnInvoiceEachPrintedWithItsTotalsTaxAndAmountInWords()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        await Save(new PurchaseQuoteForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"Date\":\"2026-01-05\",\"Reference\":\"Q-1\",\"TotalAmountInWords\":true,"
            + string.Format(Lines, expenses.Key, vat.Key) + "}");
        // The quote is fetched with Single, which holds because the business is new and has only
        // this quote.
        var quote = ApplicationData.Get(business).OfType<PurchaseQuote>().Single();
        var quotes = await server.Client.GetStringAsync(new PurchaseQuotes { FileID = business }.ToUrl());
        Assert.Contains(">140.00<", quotes);
        // With one quote in the list, there is exactly one link to a quote view.
        var quoteView = await server.Client.GetStringAsync(Links(quotes).Single(x => Path(x) == "/purchase-quote-view"));
        Assert.Contains("Paper Co", quoteView);
        AssertPrintsTotals(quoteView);

        // Copy to: the order starts as the quote, its lines included.
        var orderForm = new PurchaseOrderForm { FileID = business, Source = quote.Key }.ToUrl();
        // Posting the prefilled JSON unchanged saves the order just as the copy form offered it,
        // with Source set to the quote.
        await server.Client.PostAsync(orderForm, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = await FormJson(orderForm) }));
        var order = ApplicationData.Get(business).OfType<PurchaseOrder>().Single();
        Assert.Equal(["Paper", "Delivery"], order.Lines.Select(x => x.LineDescription));
        // The order's lines page is reached through the link on the orders list, and it must show
        // the copied Delivery line.
        Assert.Contains("Delivery", await server.Client.GetStringAsync(Links(await server.Client.GetStringAsync(new PurchaseOrders { FileID = business }.ToUrl())).Single(x => Path(x) == "/purchase-order-lines")));
        AssertPrintsTotals(await server.Client.GetStringAsync(new PurchaseOrderView { FileID = business, Key = order.Key }.ToUrl()));

        var invoiceForm = new PurchaseInvoiceForm { FileID = business, Source = order.Key }.ToUrl();
        // The same copy step turns the order into an invoice, with Source set to the order key.
        await server.Client.PostAsync(invoiceForm, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = await FormJson(invoiceForm) }));
        var invoice = ApplicationData.Get(business).OfType<PurchaseInvoice>().Single();
        // Both lines of the order, and so of the quote, reach the invoice.
        Assert.Equal(2, invoice.Lines.Length);
        var invoices = await server.Client.GetStringAsync(new PurchaseInvoices { FileID = business }.ToUrl());
        var invoiceView = await server.Client.GetStringAsync(Links(invoices).Single(x => Path(x) == "/purchase-invoice-view"));
        AssertPrintsTotals(invoiceView);
        Assert.Contains("Paper Co", invoiceView);
    }

    /// <summary>
    /// Checks that a taxed debit note of 20 on a 140 invoice leaves 118 owed, on the supplier and
    /// on the invoice.
    /// </summary>
    [Fact]
    public async Task ADebitNoteReducesWhatIsOwedToTheSupplier()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        var invoice = await NewInvoice(business, supplier, "INV-1");
        await NewDebitNote(business, supplier, invoice);
        // 20 plus 10% tax is 22, and 140 − 22 = 118; the suppliers list shows it without decimals.
        Assert.Contains(">118<", await server.Client.GetStringAsync(new Suppliers { FileID = business }.ToUrl()));
        var invoices = await server.Client.GetStringAsync(new PurchaseInvoices { FileID = business }.ToUrl());
        Assert.Contains(">118.00<", invoices);
        // The invoice's transactions page lists the debit note by its reference.
        Assert.Contains("DN-1", await server.Client.GetStringAsync(Links(invoices).Single(x => Path(x) == "/purchase-invoice-transactions")));
        // The debit notes list shows the note at 22.00, its amount plus tax.
        Assert.Contains(">22.00<", await server.Client.GetStringAsync(new DebitNotes { FileID = business }.ToUrl()));
    }

    [Fact]
    public async Task AGoodsReceiptReducesTheOrdersQuantityToReceive()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        // Inventory items come with the inventory pages; here the item is data.
        var widget = new InventoryItem { Key = Guid.NewGuid(), Name = "Widget" };
        // The item is written directly, so its key can go on the order line.
        ApplicationData.Process(business, widget);
        await Save(new PurchaseOrderForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"Date\":\"2026-01-05\",\"Reference\":\"PO-1\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":5}}]}}");
        var order = ApplicationData.Get(business).OfType<PurchaseOrder>().Single();
        var orders = new PurchaseOrders { FileID = business }.ToUrl();
        var toReceive = Links(await server.Client.GetStringAsync(orders)).Single(x => Path(x) == "/purchase-order-qty-to-receive");
        // Before anything is received, the full 10 ordered is still to be received.
        Assert.Contains(">10<", await server.Client.GetStringAsync(toReceive));

        await Save(new GoodsReceiptForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"PurchaseOrder\":\"{order.Key}\",\"Date\":\"2026-01-08\",\"Reference\":\"GR-1\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":4}}]}}");
        // Receiving 4 of the 10 leaves 6, shown on the orders list as well as on the
        // quantity-to-receive page.
        Assert.Contains(">6<", await server.Client.GetStringAsync(orders));
        var left = await server.Client.GetStringAsync(toReceive);
        Assert.Contains(">6<", left);
        Assert.DoesNotContain(">10<", left);
        var receipts = await server.Client.GetStringAsync(new GoodsReceipts { FileID = business }.ToUrl());
        var printed = await server.Client.GetStringAsync(Links(receipts).Single(x => Path(x) == "/goods-receipt-view"));
        Assert.Contains("PO-1", printed);
        // One row of the receipt's own line: the item and the quantity received.
        Assert.Single(Regex.Matches(printed, @">Widget<"));
        Assert.Matches(@">Widget</td><td[^>]*>4</td>", printed);
    }

    [Fact]
    public async Task NewPaymentOnAnInvoicePaysItsSupplierWhatIsStillOwedOnIt()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        var invoice = await NewInvoice(business, supplier, "INV-1");
        await NewDebitNote(business, supplier, invoice);
        var view = await server.Client.GetStringAsync(Links(await server.Client.GetStringAsync(new PurchaseInvoices { FileID = business }.ToUrl())).Single(x => Path(x) == "/purchase-invoice-view"));
        // The invoice view's New payment link opens a payment form; its prefilled JSON is parsed
        // so fields can be read one by one.
        var payment = JsonDocument.Parse(await FormJson(Links(view).Single(x => Path(x) == "/payment-form"))).RootElement;
        Assert.Equal(("Supplier", supplier.Key.ToString()), (payment.GetProperty("Payee").GetString(), payment.GetProperty("Supplier").GetString()));
        var line = Assert.Single(payment.GetProperty("Lines").EnumerateArray());
        // The single prefilled line pays accounts payable on this invoice for 118, the 140 invoice
        // less the 22 debit note.
        Assert.Equal((TwoAccountsWebdotNet.Model.Master.AccountKeys.AccountsPayable.ToString(), invoice.Key.ToString(), 118m),
            (line.GetProperty("Account").GetString(), line.GetProperty("AccountsPayablePurchaseInvoice").GetString(), line.GetProperty("Amount").GetDecimal()));
    }

    [Fact]
    public async Task TaxWithheldFromASupplierShowsAsWithholdingTaxPayableOnTheSupplier()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        // Sets 5% withholding on the 140 invoice, so 5% × 140 = 7 is withheld.
        await NewInvoice(business, supplier, "INV-1", ",\"WithholdingTax\":true,\"WithholdingTaxType\":\"Percentage\",\"WithholdingTaxPercentage\":5");
        // A journal entry on the account that names no supplier is none of the supplier's.
        await Save(new JournalEntryForm { FileID = business }, $"{{\"Date\":\"2026-01-15\",\"Lines\":[{{\"Account\":\"{TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount))}\",\"Credit\":3}},{{\"Account\":\"{expenses.Key}\",\"Debit\":3}}]}}");
        var suppliers = await server.Client.GetStringAsync(new Suppliers { FileID = business }.ToUrl());
        // The supplier is owed 140 − 7 = 133.
        Assert.Contains(">133<", suppliers);
        var withheld = await server.Client.GetStringAsync(Links(suppliers).Single(x => Path(x) == "/withholding-tax-payable"));
        Assert.Contains("INV-1", withheld);
        // Only the invoice's 7 appears; the 3 from the journal entry names no supplier and is left
        // out.
        Assert.Contains(">7<", withheld);
        // Its New payment settles that tax: a payment to the supplier on withholding tax payable.
        var payment = await FormJson(Links(withheld).Single(x => Path(x) == "/payment-form"));
        // The payment form is prefilled with the withholding tax payable account, whose key comes
        // from its type, and with the supplier's key.
        Assert.Contains(TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount)).ToString(), payment);
        Assert.Contains(supplier.Key.ToString(), payment);
    }

    [Fact]
    public async Task BatchOpenOrCloseClosesAPaidInvoiceAndReopensAnUnpaidOne()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        var paid = await NewInvoice(business, supplier, "INV-1");
        // An untaxed debit note of 140 cancels INV-1 in full, so nothing is owed on it while it is
        // still open.
        await NewDebitNote(business, supplier, paid, 140, taxed: false);
        var unpaid = await NewInvoice(business, supplier, "INV-2");
        // INV-2 still has 140 owing but is marked closed, written back straight into the data.
        unpaid.ClosedInvoice = true;
        ApplicationData.Process(business, unpaid);
        var batch = Links(await server.Client.GetStringAsync(new PurchaseInvoices { FileID = business }.ToUrl())).Single(x => Path(x) == "/batch-open-or-close-purchase-invoices");
        var page = await server.Client.GetStringAsync(batch);
        // The batch page lists both invoices, since each one's open or closed state does not match
        // what is owed on it.
        Assert.Contains("INV-1", page);
        Assert.Contains("INV-2", page);
        // Both keys are posted under the same field name Keys; the handler must close the paid
        // invoice and reopen the unpaid one.
        await server.Client.PostAsync(batch, new FormUrlEncodedContent([new("Keys", paid.Key.ToString()), new("Keys", unpaid.Key.ToString())]));
        Assert.Equal((true, false), (ApplicationData.Get(business).SingleOrDefault<PurchaseInvoice>(paid.Key).ClosedInvoice, ApplicationData.Get(business).SingleOrDefault<PurchaseInvoice>(unpaid.Key).ClosedInvoice));
        // Once each invoice's state matches what is owed on it, the batch page lists no invoices
        // at all.
        Assert.DoesNotContain("INV-", await server.Client.GetStringAsync(batch));
    }

    [Fact]
    public async Task ADueRecurringInvoiceIsPendingAndMakesTheInvoiceItStandsFor()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        // A next issue date of yesterday, written as yyyy-MM-dd, makes this recurring invoice due;
        // its one line is 100 taxed at 10%.
        await Save(new RecurringPurchaseInvoiceForm { FileID = business }, $"{{\"NextIssueDate\":\"{DateTime.Today.AddDays(-1):yyyy-MM-dd}\",\"Supplier\":\"{supplier.Key}\",\"Description\":\"Monthly rent\",\"Lines\":["
            + $"{{\"Account\":\"{expenses.Key}\",\"LineDescription\":\"Rent\",\"PurchaseUnitPrice\":100,\"TaxCode\":\"{vat.Key}\"}}]}}");
        // A next issue date 30 days ahead is not yet due, so this recurring invoice must stay off
        // the pending page.
        await Save(new RecurringPurchaseInvoiceForm { FileID = business }, $"{{\"NextIssueDate\":\"{DateTime.Today.AddDays(30):yyyy-MM-dd}\",\"Supplier\":\"{supplier.Key}\",\"Description\":\"Not yet\"}}");
        var invoices = await server.Client.GetStringAsync(new PurchaseInvoices { FileID = business }.ToUrl());
        var pending = await server.Client.GetStringAsync(Links(invoices).Single(x => Path(x) == "/pending-recurring-purchase-invoices"));
        Assert.Contains("Monthly rent", pending);
        Assert.DoesNotContain("Not yet", pending);
        // The due invoice is shown at 100 plus 10% tax, 110.00.
        Assert.Contains("110.00", pending);
        var form = Links(pending).Single(x => Path(x) == "/purchase-invoice-form");
        // Following the pending entry's link and posting the form's prefilled JSON creates the
        // invoice.
        await server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = await FormJson(form) }));
        var invoice = ApplicationData.Get(business).OfType<PurchaseInvoice>().Single();
        // The new invoice takes the recurring one's supplier, description and line, and its issue
        // date is the due date, yesterday.
        Assert.Equal((supplier.Key, "Monthly rent", "Rent", DateTime.Today.AddDays(-1)), (invoice.Supplier!.Value, invoice.Description, invoice.Lines.Single().LineDescription, invoice.IssueDate));
    }

    [Fact]
    public async Task TheSuppliersTransactionsListItsDocuments()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business, "Paper Co");
        var other = await NewSupplier(business, "Ink Ltd");
        var invoice = await NewInvoice(business, supplier, "INV-1");
        await NewDebitNote(business, supplier, invoice);
        await NewInvoice(business, other, "INV-9");
        var suppliers = await server.Client.GetStringAsync(new Suppliers { FileID = business }.ToUrl());
        // The suppliers list links to each supplier's transactions, so the link is picked by its
        // full URL, built for Paper Co with the list as referrer. The other supplier's link shares
        // the same path.
        var transactions = await server.Client.GetStringAsync(Links(suppliers).First(x => Path(x) == "/supplier-transactions" && x == new SupplierTransactions { FileID = business, Supplier = supplier.Key, Referrer = new Suppliers { FileID = business }.ToUrl() }.ToUrl()));
        Assert.Contains("INV-1", transactions);
        Assert.Contains("DN-1", transactions);
        // INV-9 belongs to the other supplier, so it must not appear on Paper Co's transactions.
        Assert.DoesNotContain("INV-9", transactions);
    }
}
