/*
 * Drives the sales pages over HTTP against the shared server: each test makes its own business,
 * seeds it with the Sales account and the 10% tax code, saves records by posting their JSON to
 * forms, then reads list, view and summary pages back. Pages are checked by regex over their HTML,
 * and records are checked by reading the business's data directly. Most tests build on the same
 * two-line invoice, so its figures recur throughout: 130 of sales, 10 of tax, 140 owed. Links are
 * compared by path alone, because their query strings carry keys that differ per business.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.LatePaymentFees;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.RecurringTransactions.RecurringSalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;

/// <summary>The sales pages as a user works them, in one business each.</summary>
[Collection(nameof(Server))]
public class SalesTests(Server server)
{
    // The tests give a business its accounts and tax codes as data.
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    /// <summary>
    /// A custom rate of 10, so a line of 100 carries 10 of tax; every total asserted in this class
    /// rests on this rate.
    /// </summary>
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 10 };

    /// <summary>
    /// Each test gets a fresh business, so records and totals from other tests never show up in its
    /// lists.
    /// </summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        // The same two records go into every business; invoices, quotes and credit notes name them
        // by key.
        ApplicationData.Process(business, [sales, vat]);
        return business;
    }

    /// <summary>
    /// Posts the JSON under the form field Json and returns the response without checking its
    /// status.
    /// </summary>
    Task<HttpResponseMessage> Save(HttpFramework.HttpHandler form, string json) => server.Save(form, json);

    /// <summary>
    /// Saves the customer through its form, as a user does, then reads the record back to learn the
    /// key that the save gave it.
    /// </summary>
    async Task<Customer> NewCustomer(string business, string name)
    {
        // The name is placed into the JSON as it is, so it must contain no quote or backslash.
        await Save(new CustomerForm { FileID = business }, $"{{\"Name\":\"{name}\"}}");
        // Single fails if the business holds no customer of that name or more than one.
        return ApplicationData.Get(business).OfType<Customer>().Single(x => x.Name == name);
    }

    /// <summary>An invoice of two lines on Sales, 2 × 50 taxed at 10% and 30 untaxed: 130 and 10 of tax, 140 in all.</summary>
    async Task<SalesInvoice> NewInvoice(string business, Customer customer, string reference, string issueDate = "2026-01-10", string dueDate = null)
    {
        // When no due date is given, the DueDate property is left out of the JSON rather than sent
        // as null.
        var due = dueDate == null ? "" : $",\"DueDate\":\"{dueDate}\"";
        await Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"{issueDate}\"{due},\"Reference\":\"{reference}\",\"TotalAmountInWords\":true,\"Lines\":["
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Design\",\"Qty\":2,\"SalesUnitPrice\":50,\"TaxCode\":\"{vat.Key}\"}},"
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Delivery\",\"SalesUnitPrice\":30}}]}}");
        // The reference must be unique within the business, or Single fails.
        return ApplicationData.Get(business).OfType<SalesInvoice>().Single(x => x.Reference == reference);
    }

    /// <summary>
    /// Drops the query string, so a link can be matched by its route whatever keys it carries.
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>
    /// Every href on the page is HTML-decoded, so &amp;amp; in query strings becomes &amp; and the
    /// URL can be requested as it is.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>The text of the link in the row that starts with that name.</summary>
    static (string Text, string Url) LinkBeside(string page, string name)
    {
        // Matches a cell whose whole text is the name, followed by the next cell's link. Group 1
        // is the href and group 2 is the link text, which is the balance.
        var match = Regex.Match(page, $@">{Regex.Escape(name)}</td><td[^>]*><a href=""([^""]*)"">([^<]*)</a>");
        // The name is passed as the failure message, so a missing row says which row it was.
        Assert.True(match.Success, name);
        // The text comes back raw, as "140" for example, while the URL is decoded so it can be
        // fetched.
        return (match.Groups[2].Value, WebUtility.HtmlDecode(match.Groups[1].Value));
    }

    /// <summary>
    /// The customer list shows 140, the invoice total including tax, and the link from that list
    /// opens the customer's transactions, where the invoice appears.
    /// </summary>
    [Fact]
    public async Task ACustomerIsCreatedAndListedWithWhatItOwes()
    {
        var business = await NewBusiness();
        var list = new Customers { FileID = business }.ToUrl();
        // The start page must link to the customer list; paths are compared because the query
        // strings hold the file id.
        Assert.Contains(Path(list), Links(await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl())).Select(Path));
        var customer = await NewCustomer(business, "Acme Ltd");
        await NewInvoice(business, customer, "INV-1");
        var page = await server.Client.GetStringAsync(list);
        Assert.Contains("Acme Ltd", page);
        // The surrounding angle brackets make this match a cell containing exactly 140, not a
        // number that merely contains 140.
        Assert.Contains(">140<", page);
        // Single requires the list to carry exactly one link to customer transactions, since there
        // is one customer.
        var owed = await server.Client.GetStringAsync(Links(page).Single(x => Path(x) == "/customer-transactions"));
        Assert.Contains("INV-1", owed);
    }

    /// <summary>A new invoice opened for a customer starts with that customer and its billing address.</summary>
    [Fact]
    public async Task ANewInvoiceForACustomerStartsWithItsBillingAddress()
    {
        // A form opened with a customer key copies that customer's billing address into the new
        // invoice.
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        // The record is passed with the customer's own key and name, now with an address; the form
        // below is expected to show that address.
        ApplicationData.Process(business, [new Customer { Key = customer.Key, Name = "Acme Ltd", BillingAddress = "12 Quay Street" }]);
        var form = await server.Client.GetStringAsync(new SalesInvoiceForm { FileID = business, Customer = customer.Key }.ToUrl());
        Assert.Contains("12 Quay Street", form);
        // Only the text after JSON.parse is searched, so the key must appear in the record the
        // form starts with, not merely somewhere else on the page.
        Assert.Contains(customer.Key.ToString(), form[form.IndexOf("JSON.parse")..]);
    }

    /// <summary>A custom field placed on customers is a text box of the customer form, bound to its value by the field's key.</summary>
    [Fact]
    public async Task TheCustomerFormEditsTheCustomFieldsPlacedOnCustomers()
    {
        var business = await NewBusiness();
        // Placement holds the type key of Customer. The second field is placed on InventoryItem,
        // so it must stay off the customer form.
        var bin = new CustomField { Key = Guid.NewGuid(), Name = "BIN", Placement = [TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(Customer))] };
        ApplicationData.Process(business, [bin, new CustomField { Key = Guid.NewGuid(), Name = "Colour", Placement = [TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(InventoryItem))] }]);
        var form = WebUtility.HtmlDecode(await server.Client.GetStringAsync(new CustomerForm { FileID = business }.ToUrl()));
        // The text box binds to CustomFields indexed by the field's key, not by its name.
        Assert.Contains($"v-model=\"model.CustomFields['{bin.Key}']\"", form);
        Assert.DoesNotContain("Colour", form);
    }

    /// <summary>
    /// Summary balances from the invoice: receivable 140, Sales income 130 (100 + 30, before tax)
    /// and Tax Payable 10. Each balance links to the ledger lines that make it up.
    /// </summary>
    [Fact]
    public async Task TheSummaryShowsReceivablesAndSalesWhichOpenTheirLedgerLines()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        await NewInvoice(business, customer, "INV-1");
        var summary = await server.Client.GetStringAsync(new BusinessSummaryView { FileID = business }.ToUrl());
        var (receivable, receivableLines) = LinkBeside(summary, "Accounts receivable");
        var (income, incomeLines) = LinkBeside(summary, "Sales");
        // Comparing as a tuple reports both balances together when the check fails.
        Assert.Equal(("140", "130"), (receivable, income));
        Assert.Equal("10", LinkBeside(summary, "Tax Payable").Text);
        var lines = await server.Client.GetStringAsync(receivableLines);
        Assert.Contains("INV-1", lines);
        // The receivable side posts the invoice as one line of 140.
        Assert.Contains(">140<", lines);
        // The income side posts each invoice line on its own, so both descriptions appear, and the
        // lines together make 130.
        var salesLines = await server.Client.GetStringAsync(incomeLines);
        Assert.Contains("Design", salesLines);
        Assert.Contains("Delivery", salesLines);
        Assert.Contains(">130<", salesLines);
    }

    /// <summary>The JSON record a form starts with, as the browser gets it.</summary>
    async Task<string> FormJson(HttpFramework.HttpHandler form) =>
        Regex.Unescape(Regex.Match(await server.Client.GetStringAsync(form.ToUrl()), @"JSON\.parse\(""(.*?)""\)").Groups[1].Value);

    /// <summary>
    /// Applies to any printed quote, order or invoice built from the shared two lines: tax of 10,
    /// total of 140.00, and the total spelled out in words.
    /// </summary>
    static void AssertPrintsTotals(string page)
    {
        Assert.Contains(">Subtotal</td>", page);
        // Printed amounts carry two decimals, unlike the list and summary balances.
        Assert.Matches(@">VAT 10%</td><td[^>]*>10\.00<", page);
        Assert.Matches(@">Total</td><td[^>]*>140\.00<", page);
        Assert.Contains("One hundred forty only", page);
    }

    /// <summary>
    /// The quote is saved with the invoice's two lines. The order and the invoice are each made by
    /// opening a form with Source set to the previous record and saving its starting JSON
    /// untouched.
    /// </summary>
    [Fact]
    public async Task AQuoteBecomesAnOrderThenAnInvoiceEachPrintedWithItsTotalsTaxAndAmountInWords()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        // The same lines as NewInvoice, under the reference Q-1.
        await Save(new SalesQuoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-01-05\",\"Reference\":\"Q-1\",\"TotalAmountInWords\":true,\"Lines\":["
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Design\",\"Qty\":2,\"SalesUnitPrice\":50,\"TaxCode\":\"{vat.Key}\"}},"
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Delivery\",\"SalesUnitPrice\":30}}]}}");
        var quote = ApplicationData.Get(business).OfType<SalesQuote>().Single();
        var quotes = await server.Client.GetStringAsync(new SalesQuotes { FileID = business }.ToUrl());
        Assert.Contains(">140.00<", quotes);
        // Single: exactly one link on the quote list opens a quote view.
        var quoteView = await server.Client.GetStringAsync(Links(quotes).Single(x => Path(x) == "/sales-quote-view"));
        Assert.Contains("Acme Ltd", quoteView);
        AssertPrintsTotals(quoteView);

        // Copy to: the order starts as the quote, its lines included.
        var orderForm = new SalesOrderForm { FileID = business, Source = quote.Key };
        // Posting back the form's own starting record, unchanged, is what copies the quote into
        // the order.
        await Save(orderForm, await FormJson(orderForm));
        var order = ApplicationData.Get(business).OfType<SalesOrder>().Single();
        // The lines keep their order through the copy.
        Assert.Equal(["Design", "Delivery"], order.Lines.Select(x => x.LineDescription));
        Assert.Contains("Delivery", await server.Client.GetStringAsync(new SalesQuoteLines { FileID = business }.ToUrl()));
        Assert.Contains("Delivery", await server.Client.GetStringAsync(new SalesOrderLines { FileID = business }.ToUrl()));
        AssertPrintsTotals(await server.Client.GetStringAsync(new SalesOrderView { FileID = business, Key = order.Key }.ToUrl()));

        // An invoice is copied from the order the same way.
        var invoiceForm = new SalesInvoiceForm { FileID = business, Source = order.Key };
        await Save(invoiceForm, await FormJson(invoiceForm));
        var invoice = ApplicationData.Get(business).OfType<SalesInvoice>().Single();
        // Both lines survive the copy from quote to order and from order to invoice.
        Assert.Equal(2, invoice.Lines.Length);
        var invoices = await server.Client.GetStringAsync(new SalesInvoices { FileID = business }.ToUrl());
        AssertPrintsTotals(await server.Client.GetStringAsync(Links(invoices).Single(x => Path(x) == "/sales-invoice-view")));
    }

    /// <summary>
    /// Once a customer bills in a foreign currency, the spelled total names that currency and is
    /// written in title case, unlike the shared invoice's wording.
    /// </summary>
    [Fact]
    public async Task TheTotalOfAQuoteAndAnInvoiceForACustomerInAForeignCurrencyIsSpelledInThatCurrency()
    {
        var business = await NewBusiness();
        var rupee = new ForeignCurrency { Key = Guid.NewGuid(), Code = "INR", Name = "Rupee" };
        // The currency must exist before the customer names it by key.
        ApplicationData.Process(business, rupee);
        await Save(new CustomerForm { FileID = business }, $"{{\"Name\":\"Delhi Ltd\",\"Currency\":\"{rupee.Key}\"}}");
        var customer = ApplicationData.Get(business).OfType<Customer>().Single();
        // A single untaxed line of 140, so the spelled total is the same figure the invoice
        // reaches with tax.
        await Save(new SalesQuoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-01-05\",\"TotalAmountInWords\":true,\"Lines\":[{{\"Account\":\"{sales.Key}\",\"SalesUnitPrice\":140}}]}}");
        var quote = ApplicationData.Get(business).OfType<SalesQuote>().Single();
        Assert.Contains("One Hundred Forty Rupees Only", await server.Client.GetStringAsync(new SalesQuoteView { FileID = business, Key = quote.Key }.ToUrl()));
        var invoice = await NewInvoice(business, customer, "INV-1");
        Assert.Contains("One Hundred Forty Rupees Only", await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl()));
    }

    /// <summary>A new document starts dated today, so one saved untouched is not dated 0001-01-01.</summary>
    [Fact]
    public async Task ANewDocumentStartsDatedToday()
    {
        var business = await NewBusiness();
        // The date is written in the same yyyy-MM-dd form the JSON uses.
        var today = DateTime.Today.ToString("yyyy-MM-dd");
        Assert.Contains($"\"IssueDate\":\"{today}\"", await FormJson(new SalesQuoteForm { FileID = business }));
        // A delivery note dates itself through DeliveryDate, not IssueDate.
        Assert.Contains($"\"DeliveryDate\":\"{today}\"", await FormJson(new DeliveryNoteForm { FileID = business }));
    }

    /// <summary>The form a view's In-line edit opens leads with what the view's script looks for: a 'flex justify-between' row of the title, then an element it hides.</summary>
    [Fact]
    public async Task TheFormThatInLineEditOpensLeadsWithItsTitleRow()
    {
        // The edit link of an invoice view is followed, and the shape of the page it opens is
        // checked with an HTML parser.
        var business = await NewBusiness();
        var invoice = await NewInvoice(business, await NewCustomer(business, "Acme Ltd"), "INV-1");
        var view = await server.Client.GetStringAsync(new SalesInvoiceView { FileID = business, Key = invoice.Key }.ToUrl());
        // Finds the first link that targets modal_Edit and decodes its URL.
        var edit = WebUtility.HtmlDecode(Regex.Match(view, "<a href=\"([^\"]*)\"[^>]*target=\"modal_Edit\"").Groups[1].Value);
        // Finds the first element carrying both classes. The ! asserts that such an element
        // exists; a missing one would throw on the next line.
        var row = new AngleSharp.Html.Parser.HtmlParser().ParseDocument(await server.Client.GetStringAsync(edit)).QuerySelector(".flex.justify-between")!;
        // The first child node must be an element, not a text node, and its text must be the
        // title.
        Assert.Equal("Sales Invoice", Assert.IsAssignableFrom<AngleSharp.Dom.IElement>(row.ChildNodes[0]).TextContent);
        // The second child node must also be an element: this is the element the view's script
        // hides.
        Assert.IsAssignableFrom<AngleSharp.Dom.IElement>(row.ChildNodes[1]);
    }

    /// <summary>A credit note for 20 and its 10% tax on that invoice, or for an untaxed amount.</summary>
    async Task NewCreditNote(string business, Customer customer, SalesInvoice invoice, decimal amount = 20, bool taxed = true) =>
        await Save(new CreditNoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{invoice.Key}\",\"IssueDate\":\"2026-01-20\",\"Reference\":\"CN-1\",\"Lines\":["
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Returned\",\"SalesUnitPrice\":{amount}" + (taxed ? $",\"TaxCode\":\"{vat.Key}\"" : "") + "}]}");

    /// <summary>
    /// 140 − 22 = 118: the credit note lowers both the customer's balance and the balance shown for
    /// the invoice.
    /// </summary>
    [Fact]
    public async Task ACreditNoteReducesWhatTheCustomerOwes()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        var invoice = await NewInvoice(business, customer, "INV-1");
        await NewCreditNote(business, customer, invoice);
        // The customer list shows whole numbers.
        Assert.Contains(">118<", await server.Client.GetStringAsync(new Customers { FileID = business }.ToUrl()));
        Assert.Contains(">118.00<", await server.Client.GetStringAsync(new SalesInvoices { FileID = business }.ToUrl()));
        var creditNotes = await server.Client.GetStringAsync(new CreditNotes { FileID = business }.ToUrl());
        // The credit note lists at 20 plus 2 of tax.
        Assert.Contains(">22.00<", creditNotes);
        Assert.Matches(@">Total</td><td[^>]*>22\.00<", await server.Client.GetStringAsync(Links(creditNotes).Single(x => Path(x) == "/credit-note-view")));
    }

    /// <summary>
    /// An order for 10 widgets has 10 to deliver. A delivery note for 4 leaves 6 to deliver and 4
    /// delivered but not yet invoiced.
    /// </summary>
    [Fact]
    public async Task ADeliveryNoteReducesTheOrdersQuantityToDeliver()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        // Inventory items come with the inventory pages; here the item is data.
        var widget = new InventoryItem { Key = Guid.NewGuid(), Name = "Widget" };
        ApplicationData.Process(business, widget);
        // The line is for an inventory item rather than an account. An order dates itself through
        // Date.
        await Save(new SalesOrderForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"Date\":\"2026-01-05\",\"Reference\":\"SO-1\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":10,\"SalesUnitPrice\":5}}]}}");
        var order = ApplicationData.Get(business).OfType<SalesOrder>().Single();
        var orders = new SalesOrders { FileID = business }.ToUrl();
        var toDeliver = Links(await server.Client.GetStringAsync(orders)).Single(x => Path(x) == "/sales-order-qty-to-deliver");
        Assert.Contains(">10<", await server.Client.GetStringAsync(toDeliver));

        // SalesOrder ties the delivery note to the order, which is how the order's quantity goes
        // down.
        await Save(new DeliveryNoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"SalesOrder\":\"{order.Key}\",\"DeliveryDate\":\"2026-01-08\",\"Reference\":\"DN-1\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":4}}]}}");
        // The order list itself shows what remains to deliver.
        Assert.Contains(">6<", await server.Client.GetStringAsync(orders));
        var left = await server.Client.GetStringAsync(toDeliver);
        Assert.Contains(">6<", left);
        // The old quantity must be gone, not merely joined by the new one.
        Assert.DoesNotContain(">10<", left);
        var deliveryNotes = await server.Client.GetStringAsync(new DeliveryNotes { FileID = business }.ToUrl());
        var printed = await server.Client.GetStringAsync(Links(deliveryNotes).Single(x => Path(x) == "/delivery-note-view"));
        // The printed delivery note names the order's reference.
        Assert.Contains("SO-1", printed);
        Assert.Contains("Widget", printed);
        // Delivered and not invoiced yet: the customer's quantity to invoice.
        var toInvoice = Links(await server.Client.GetStringAsync(new Customers { FileID = business }.ToUrl())).Single(x => Path(x) == "/customer-qty-to-invoice");
        Assert.Contains(">4<", await server.Client.GetStringAsync(toInvoice));
    }

    /// <summary>
    /// The invoice falls due on 2026-01-31 and the fee is dated 2026-03-01, after that. The fee of
    /// 5 raises the invoice balance to 140 + 5 = 145 and shows as 5 of income.
    /// </summary>
    [Fact]
    public async Task ALatePaymentFeeOnAnOverdueInvoiceAddsToItsBalanceAndToIncome()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        var invoice = await NewInvoice(business, customer, "INV-1", "2026-01-10", "2026-01-31");
        await Save(new LatePaymentFeeForm { FileID = business }, $"{{\"Date\":\"2026-03-01\",\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{invoice.Key}\",\"Amount\":5}}");
        var fees = await server.Client.GetStringAsync(new LatePaymentFees { FileID = business }.ToUrl());
        Assert.Contains("INV-1", fees);
        Assert.Contains(">5.00<", fees);
        Assert.Contains(">145.00<", await server.Client.GetStringAsync(new SalesInvoices { FileID = business }.ToUrl()));
        var summary = await server.Client.GetStringAsync(new BusinessSummaryView { FileID = business }.ToUrl());
        Assert.Equal("5", LinkBeside(summary, "Late payment fees").Text);
        // The receivable includes the fee, so it is 145.
        Assert.Equal("145", LinkBeside(summary, "Accounts receivable").Text);
    }

    /// <summary>
    /// INV-1 is paid in full but open; INV-2 is unpaid but closed. One batch post flips both.
    /// </summary>
    [Fact]
    public async Task BatchOpenOrCloseClosesAPaidInvoiceAndReopensAnUnpaidOne()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        var paid = await NewInvoice(business, customer, "INV-1");
        // An untaxed credit note of 140 brings INV-1's balance to 0.
        await NewCreditNote(business, customer, paid, 140, taxed: false);
        var unpaid = await NewInvoice(business, customer, "INV-2");
        // This change goes into the data directly, since the invoice form is not used to close it.
        unpaid.ClosedInvoice = true;
        ApplicationData.Process(business, unpaid);
        var batch = new BatchOpenOrCloseSalesInvoices { FileID = business };
        var page = await server.Client.GetStringAsync(batch.ToUrl());
        Assert.Contains("INV-1", page);
        Assert.Contains("INV-2", page);
        // Each selected invoice is sent under the repeated field Keys.
        await server.Client.PostAsync(batch.ToUrl(), new FormUrlEncodedContent([new("Keys", paid.Key.ToString()), new("Keys", unpaid.Key.ToString())]));
        // The paid invoice is now closed and the unpaid one open.
        Assert.Equal((true, false), (ApplicationData.Get(business).SingleOrDefault<SalesInvoice>(paid.Key).ClosedInvoice, ApplicationData.Get(business).SingleOrDefault<SalesInvoice>(unpaid.Key).ClosedInvoice));
        // After the batch, each invoice's state matches its balance, so the page offers neither of
        // them.
        Assert.DoesNotContain("INV-", await server.Client.GetStringAsync(batch.ToUrl()));
    }

    /// <summary>
    /// A template due yesterday is pending. One due in 30 days is not. Opening the pending
    /// template's invoice form and saving it untouched makes the invoice.
    /// </summary>
    [Fact]
    public async Task ADueRecurringInvoiceIsPendingAndMakesTheInvoiceItStandsFor()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business, "Acme Ltd");
        // The date is set relative to today, so this template stays due whenever the test runs.
        await Save(new RecurringSalesInvoiceForm { FileID = business }, $"{{\"NextIssueDate\":\"{DateTime.Today.AddDays(-1):yyyy-MM-dd}\",\"Customer\":\"{customer.Key}\",\"Description\":\"Monthly support\",\"Lines\":["
            + $"{{\"Account\":\"{sales.Key}\",\"LineDescription\":\"Support\",\"SalesUnitPrice\":100,\"TaxCode\":\"{vat.Key}\"}}]}}");
        // This template has no lines; it is there only to show that a future date keeps it off the
        // pending list.
        await Save(new RecurringSalesInvoiceForm { FileID = business }, $"{{\"NextIssueDate\":\"{DateTime.Today.AddDays(30):yyyy-MM-dd}\",\"Customer\":\"{customer.Key}\",\"Description\":\"Not yet\"}}");
        var invoices = await server.Client.GetStringAsync(new SalesInvoices { FileID = business }.ToUrl());
        var pending = await server.Client.GetStringAsync(Links(invoices).Single(x => Path(x) == "/pending-recurring-sales-invoices"));
        Assert.Contains("Monthly support", pending);
        Assert.DoesNotContain("Not yet", pending);
        // One line of 100 plus 10% tax gives 110.00.
        Assert.Contains("110.00", pending);
        // The pending list links to a new sales invoice form, prefilled from the template.
        var form = Links(pending).Single(x => Path(x) == "/sales-invoice-form");
        var json = Regex.Unescape(Regex.Match(await server.Client.GetStringAsync(form), @"JSON\.parse\(""(.*?)""\)").Groups[1].Value);
        // This is the same as Save: the untouched starting record is posted as Json.
        await server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));
        // Single: the post made the business's first and only invoice.
        var invoice = ApplicationData.Get(business).OfType<SalesInvoice>().Single();
        // Customer is nullable on the invoice, hence the ! and .Value.
        Assert.Equal((customer.Key, "Monthly support", "Support"), (invoice.Customer!.Value, invoice.Description, invoice.Lines.Single().LineDescription));
    }
}
