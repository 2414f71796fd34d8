/*
 * Runs cases found in a browser against the shared test server. Each test seeds a fresh business
 * with NewBusiness and posts JSON through server.Save. It then fetches pages with Get and checks
 * either the options a form's select offers or the visible text of a page. Text strips markup so
 * an assertion can match a run of table cells as one string, and Options reads the labels of the
 * select bound to a given v-model. Saved records are read back through ApplicationData.Get so
 * their server-assigned keys can be put into later JSON.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Employees;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Payslips;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByItem;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.InventoryLocations;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.NonInventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

/// <summary>Faults found trying the inventory and report pages in a browser, each mended and kept so here.</summary>
[Collection(nameof(Server))]
public class TriesTests(Server server)
{
    /// <summary>
    /// Scripts and styles are removed with their contents first, so template code inside them never
    /// reaches the text. Every other tag then becomes a space, entities are decoded and whitespace
    /// runs shrink to one space. Cells therefore come out as words separated by single spaces,
    /// which is why assertions match runs like "0 10 100 ".
    /// </summary>
    static string Text(string page) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline), "<[^>]+>", " ")), "\\s+", " ");

    /// <summary>The names a form's select offers for the field it binds.</summary>
    static string[] Options(string page, string model) => Regex.Matches(Regex.Match(page, $"v-model=\"{Regex.Escape(model)}\"[^>]*>(.*?)</select>", RegexOptions.Singleline).Groups[1].Value, "<option[^>]*>([^<]*)</option>")
        .Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).Where(x => x != "").ToArray();

    /// <summary>
    /// Asserts a 200 status before returning the body, so a page that errors fails here rather than
    /// in a later content check.
    /// </summary>
    async Task<string> Get(HttpFramework.HttpHandler page)
    {
        var response = await server.Client.GetAsync(page.ToUrl());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>
    /// Gives a new business one inventory item (code W-1, name Widget) and one location, then
    /// returns their stored records. Single throws unless the business holds exactly one of each,
    /// so every caller starts from that known state.
    /// </summary>
    async Task<(string Id, InventoryItem Item, InventoryLocation Store)> NewBusiness()
    {
        var id = await server.NewBusiness();
        await server.Save(new InventoryItemForm { FileID = id }, "{\"Name\":\"Widget\",\"ItemCode\":\"W-1\"}");
        await server.Save(new InventoryLocationForm { FileID = id }, "{\"Name\":\"Store\"}");
        var database = ApplicationData.Get(id);
        return (id, database.OfType<InventoryItem>().Single(), database.OfType<InventoryLocation>().Single());
    }

    /// <summary>A key field with words before its record type, an Item, a payslip's employee and items, a bill of materials, a payment's bank account or an account named WhenSold offered every named record (customers, accounts, locations).</summary>
    [Fact]
    public async Task FormsOfferTheRecordsTheirFieldsName()
    {
        var (id, _, _) = await NewBusiness();
        var transfer = await Get(new InventoryTransferForm { FileID = id });
        // The transfer's destination offers the one location, and its item field shows the code
        // and name joined as "W-1 - Widget".
        Assert.Equal(["Store"], Options(transfer, "model.ToInventoryLocation"));
        Assert.Equal(["W-1 - Widget"], Options(transfer, "line.Item"));
        Assert.Equal(["W-1 - Widget"], Options(await Get(new ProductionOrderForm { FileID = id }), "line.BillOfMaterials"));
        var nonInventory = await Get(new NonInventoryItemForm { FileID = id });
        // The sale account field offers accounts, including "Inventory Sales" in a fresh business,
        // while the purchase account field must not offer the location.
        Assert.Contains("Inventory Sales", Options(nonInventory, "model.WhenSold"));
        Assert.DoesNotContain("Store", Options(nonInventory, "model.WhenPurchased"));
        // The fresh business has no records of the kinds these fields name, so each select must be
        // empty rather than filled with other records.
        Assert.Empty(Options(await Get(new InventoryItemForm { FileID = id }), "model.DefaultTaxCode"));
        Assert.Empty(Options(await Get(new PaymentForm { FileID = id }), "model.PaidFrom"));
        Assert.Empty(Options(await Get(new ReceiptForm { FileID = id }), "model.ReceivedIn"));
        // An employee and an earnings item are saved first, so the payslip's selects each have one
        // record to offer.
        await server.Save(new EmployeeForm { FileID = id }, "{\"Name\":\"Erin\"}");
        await server.Save(new PayslipEarningsItemForm { FileID = id }, "{\"Name\":\"Salary\"}");
        var payslip = await Get(new PayslipForm { FileID = id });
        Assert.Equal(["Erin"], Options(payslip, "model.employee"));
        Assert.Equal(["Salary"], Options(payslip, "line.Item"));
    }

    /// <summary>A transfer moved goods and netted to nothing, but the item's transactions showed it as qty -4 with 4 insufficient, and the qty column added to 6 of the 10 held.</summary>
    [Fact]
    public async Task TransferNetsToNothingInTheItemsTransactions()
    {
        var (id, item, store) = await NewBusiness();
        await server.Save(new SupplierForm { FileID = id }, "{\"Name\":\"Sam\"}");
        var supplier = ApplicationData.Get(id).OfType<Supplier>().Single();
        // Buys 10 of the item at 10 each, a value of 100, and then transfers 4 of them to the
        // store on a later day.
        await server.Save(new PurchaseInvoiceForm { FileID = id }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-02-01\",\"Lines\":[{{\"Item\":\"{item.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":10}}]}}");
        await server.Save(new InventoryTransferForm { FileID = id }, $"{{\"Date\":\"2026-02-02\",\"ToInventoryLocation\":\"{store.Key}\",\"Lines\":[{{\"Item\":\"{item.Key}\",\"Qty\":4}}]}}");
        var page = Text(await Get(new InventoryItemTransactions { FileID = id, InventoryItem = item.Key }));
        // Rows are listed newest first. The transfer row reads 0 then 100, so it adds no quantity,
        // and the purchase row reads 10, 10 and 100.
        Assert.Contains("02/02/2026 Inventory Transfer 0 100 Edit View 02/01/2026 Purchase Invoice 10 10 100", page);
        // The page is cut just after its last "100 ", so the closing figures must read 0, 10 and
        // 100. The 10 is the purchase's 10 plus the transfer's 0.
        Assert.EndsWith("0 10 100 ", page[..(page.LastIndexOf("100 ") + 4)]);
    }

    /// <summary>A form opened from a list (New Report, Edit) went back to the summary page when saved; a report saved with no periods made its list throw.</summary>
    [Fact]
    public async Task ListsFormsComeBackToTheListAndAReportWithoutPeriodsStillLists()
    {
        var (id, _, _) = await NewBusiness();
        var list = await Get(new CustomerSummaryList { FileID = id });
        // Takes the list's one link to the report form, as a browser would follow it. The link is
        // HTML-decoded so that &amp; in its query string becomes & again.
        var form = Regex.Matches(list, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).Single(x => x.StartsWith("/customer-summary-form"));
        // Posts the Json field that the form page sends. The redirect's Location must lead back to
        // the list the link came from.
        var saved = await server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}" }));
        Assert.StartsWith("/customer-summary-list", saved.Headers.Location.OriginalString);
        // The saved report's edit link, found by its Key, must also carry the list's address. It
        // is URL-decoded because that address is encoded inside the query string.
        Assert.Contains("/customer-summary-list", Regex.Matches(await Get(new CustomerSummaryList { FileID = id }), "href=\"([^\"]*)\"").Select(x => WebUtility.UrlDecode(x.Groups[1].Value)).Single(x => x.StartsWith("/customer-summary-form") && x.Contains("Key=" + ApplicationData.Get(id).OfType<CustomerSummary>().Single().Key)));
        // An empty Periods array must still let the list render and show the report's description.
        await server.Save(new SalesInvoiceTotalsByItemForm { FileID = id }, "{\"Description\":\"No periods\",\"Periods\":[]}");
        Assert.Contains("No periods", Text(await Get(new SalesInvoiceTotalsByItemList { FileID = id })));
    }

    /// <summary>The sales register of one item listed every line of the invoices that sold it, other items' lines too.</summary>
    [Fact]
    public async Task Mushak62ListsOnlyTheLinesOfItsItem()
    {
        var (id, item, _) = await NewBusiness();
        await server.Save(new InventoryItemForm { FileID = id }, "{\"Name\":\"Gadget\",\"ItemCode\":\"G-1\"}");
        await server.Save(new CustomerForm { FileID = id }, "{\"Name\":\"Carla\"}");
        var database = ApplicationData.Get(id);
        var (gadget, customer) = (database.OfType<InventoryItem>().Single(x => x.ItemCode == "G-1"), database.OfType<Customer>().Single());
        // One invoice sells one Widget at 20 and two Gadgets at 50, so a register for the Widget
        // has a single line to show.
        await server.Save(new SalesInvoiceForm { FileID = id }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-02-01\",\"Reference\":\"S1\",\"Lines\":[{{\"Item\":\"{item.Key}\",\"Qty\":1,\"SalesUnitPrice\":20}},{{\"Item\":\"{gadget.Key}\",\"Qty\":2,\"SalesUnitPrice\":50}}]}}");
        await server.Save(new Mushak62Form { FileID = id }, $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\",\"Item\":\"{item.Key}\"}}");
        var page = Text(await Get(new Mushak62View { FileID = id, Key = ApplicationData.Get(id).OfType<Mushak62>().Single().Key }));
        // "SalesInvoice" may appear exactly once in the page text, matching the one Widget line.
        Assert.Single(Regex.Matches(page, "SalesInvoice"));
    }
}
