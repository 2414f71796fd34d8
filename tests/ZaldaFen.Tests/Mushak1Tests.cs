/*
 * Tests the Mushak (VAT) forms end to end over HTTP, as a user would work them. Each test builds a
 * fresh business through NewBusiness, records sales, purchases or production through server.Save,
 * then uses CreateFromList to walk Settings, Mushaks, the form's list and its New link, and posts
 * the form as JSON. View and Rows then fetch the printed page and break its table into trimmed
 * cell text, so that assertions can compare whole rows of figures. The number format, two decimal
 * places and the custom fields for BINs and supplementary duty set up in NewBusiness are what give
 * the printed figures their grouping, their decimals and their extra columns.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

/// <summary>The Mushak (VAT) forms 4.3, 6.1, 6.2, 6.2.1 and 6.3, each created from its list (reached from Settings and Mushaks) and printed, in one business each.</summary>
[Collection(nameof(Server))]
public class Mushak1Tests(Server server)
{
    /// <summary>
    /// These are the keys of custom fields. CustomerBin and SupplierBin key the BIN values saved on
    /// customers and suppliers, BusinessBin keys the business's own BIN, and SupplementaryDuty keys
    /// the chair's duty rate.
    /// </summary>
    static readonly Guid BusinessBin = new("8987235c-6236-4317-94c6-b1cefadfbb5d"), CustomerBin = new("5730592d-e968-45c8-91d8-ff2b31738fc2"),
        SupplierBin = new("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"), SupplementaryDuty = new("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca");

    // The business's settings, accounts, tax code and items, as data.
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    /// <summary>
    /// This tax code uses a custom rate of 15, so each test's VAT is 15% of the taxed amount, for
    /// example 15% of 220 is 33.
    /// </summary>
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 15%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 15 };
    /// <summary>
    /// The chair carries "10" under the SupplementaryDuty field, which the forms print as a 10%
    /// duty, or 20 on a sale of 200.
    /// </summary>
    readonly InventoryItem chair = new() { Key = Guid.NewGuid(), Name = "Chair", ItemCode = "C1", UnitName = "pcs", CustomFields = new() { [SupplementaryDuty] = "10" } };
    /// <summary>
    /// The wood's default purchase price of 20 is what form 4.3 values it at: 10 kg at 20 gives
    /// 200.00.
    /// </summary>
    readonly InventoryItem wood = new() { Key = Guid.NewGuid(), Name = "Wood", ItemCode = "W1", UnitName = "kg", HasDefaultPurchaseUnitPrice = true, DefaultPurchaseUnitPrice = 20 };

    /// <summary>
    /// Builds a business with an address, its own BIN, a number format, a base currency of two
    /// decimals and the shared account, tax code and items, so the forms can print grouped amounts
    /// with two decimals.
    /// </summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        var details = ApplicationData.Get(business).Single<BusinessDetails>();
        details.Address = "Dhaka";
        details.CustomFields = new() { [BusinessBin] = "BIN-0001" };
        // The key comes from GetGuidByType, so the format is saved as the business's one setting
        // of that type, not as a new object. Its value groups digits in threes with a comma.
        var format = new DateAndNumberFormat { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(DateAndNumberFormat)), NumberFormat = NumberFormat(",", 3) };
        // All these objects are saved in one Process call, before any request is made, so every
        // page sees them.
        ApplicationData.Process(business, [details, format, new BaseCurrency { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BaseCurrency)), DecimalPlaces = 2 },
            sales, vat, chair, wood]);
        return business;
    }

    /// <summary>
    /// Returns the number format as a Base64 string of its protobuf bytes, because that is the
    /// string form the NumberFormat property holds.
    /// </summary>
    static string NumberFormat(string separator, params int[] sizes)
    {
        using var stream = new MemoryStream();
        ProtoBuf.Serializer.Serialize(stream, new DateAndNumberFormat.NumberFormatParts { GroupSeparator = separator, GroupSizes = sizes });
        return Convert.ToBase64String(stream.ToArray());
    }

    /// <summary>
    /// Each href is HTML-decoded, so a query joined with &amp;amp; in the markup comes back as a
    /// usable URL.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// Drops the query string, so links can be found by their route alone, for example
    /// "/mushaks?FileID=..." gives "/mushaks".
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>Opens the list from the Mushaks page, its New button, and saves the form there with the JSON given; gives the list and the form as the browser got it.</summary>
    async Task<(string List, string Form)> CreateFromList(string business, string list, string json)
    {
        // The form's route comes from the list's route: "/mushak63s" loses its trailing s and
        // gains "-form", giving "/mushak63-form".
        var formPath = list.TrimEnd('s') + "-form";
        var settings = await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl());
        var mushaks = await server.Client.GetStringAsync(Links(settings).Single(x => Path(x) == "/mushaks"));
        var listUrl = Links(mushaks).Single(x => Path(x) == list);
        // First takes the earliest link to the form route on the list page, which is where the New
        // button's link is expected to be.
        var newUrl = Links(await server.Client.GetStringAsync(listUrl)).First(x => Path(x) == formPath);
        var form = await server.Client.GetStringAsync(newUrl);
        // The response is not checked here. Callers learn whether the save worked from the list
        // that is read back after it.
        await server.Client.PostAsync(newUrl, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));
        // The list is read again after the post, so the new row is on it. The form is the page as
        // it was before saving.
        return (await server.Client.GetStringAsync(listUrl), form);
    }

    /// <summary>The printable view of the only row of a list.</summary>
    async Task<string> View(string list, string view) =>
        await server.Client.GetStringAsync(Links(list).Single(x => Path(x) == view));

    /// <summary>The cells of the table rows of a printed form, as text.</summary>
    static string[][] Rows(string page) => Regex.Matches(page, "<tr>(.*?)</tr>", RegexOptions.Singleline)
        .Select(x => Regex.Matches(x.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Trim()).ToArray())
        .Where(x => x.Length > 0).ToArray();

    /// <summary>
    /// A new business has no customers, so Single finds the one just saved. Its BIN is stored under
    /// the CustomerBin custom field.
    /// </summary>
    async Task<Customer> NewCustomer(string business)
    {
        await server.Save(new CustomerForm { FileID = business }, $"{{\"Name\":\"Acme Ltd\",\"BillingAddress\":\"Chittagong\",\"CustomFields\":{{\"{CustomerBin}\":\"BIN-0002\"}}}}");
        return ApplicationData.Get(business).OfType<Customer>().Single();
    }

    /// <summary>2 chairs at 100 each, VAT 15% on top.</summary>
    async Task<SalesInvoice> SellChairs(string business, Customer customer, string date = "2026-01-20")
    {
        // Gives one line: 2 chairs at 100 on the sales account, taxed with the 15% code. The
        // reference is INV-1, which later assertions look for.
        await server.Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"INV-1\",\"Lines\":["
            + $"{{\"Account\":\"{sales.Key}\",\"Item\":\"{chair.Key}\",\"Qty\":2,\"SalesUnitPrice\":100,\"TaxCode\":\"{vat.Key}\"}}]}}");
        return ApplicationData.Get(business).OfType<SalesInvoice>().Single();
    }

    /// <summary>
    /// Form 6.3 prints the sales invoice as a tax invoice, with supplementary duty and VAT worked
    /// out per line and in total.
    /// </summary>
    [Fact]
    public async Task Mushak63PrintsTheSalesInvoiceWithSupplementaryDutyAndVat()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business);
        var invoice = await SellChairs(business, customer);
        var (list, form) = await CreateFromList(business, "/mushak63s", $"{{\"Reference\":\"M63-1\",\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{invoice.Key}\"}}");
        Assert.Contains("Acme Ltd", form);
        Assert.Contains("M63-1", list);
        var view = await View(list, "/mushak63-view");
        Assert.Contains("BIN-0002", view);
        // The invoice reference is printed followed by a dash separator.
        Assert.Contains("INV-1 — ", view);
        var rows = Rows(view);
        // 2 × 100; supplementary duty at the item's 10% on 200; VAT at 15% on 200 + 20.
        Assert.Equal(["1", "C1 - Chair", "pcs", "2", "100", "200.00", "", "200.00", "10%", "20.00", "15%", "33.00", "253.00"], rows.Single(x => x[0] == "1"));
        // Cells 3, 7, 9 and 10 of the total row hold the amount, duty, VAT and grand total. The
        // totals row has fewer cells than a line row.
        var total = rows.Single(x => x[0] == "Total :");
        Assert.Equal(["200.00", "20.00", "33.00", "253.00"], new[] { total[3], total[7], total[9], total[10] });
    }

    /// <summary>
    /// Form 4.3 prints the cost makeup of a finished item: its materials and wastage, its direct
    /// and indirect expenses, and the profit expected.
    /// </summary>
    [Fact]
    public async Task Mushak43PrintsTheMaterialsWastageExpensesAndProfitOfTheFinishedItem()
    {
        var business = await NewBusiness();
        var overheads = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Overheads" };
        var labour = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Labour" };
        ApplicationData.Process(business, [overheads, labour]);
        var (list, form) = await CreateFromList(business, "/mushak43s", $"{{\"IssueDate\":\"2026-01-05\",\"Reference\":\"M43-1\",\"FinishedInventoryItem\":\"{chair.Key}\",\"FirstDeliveryDateOfGoods\":true,\"Date\":\"2026-01-15\","
            + $"\"BillOfMaterials\":[{{\"BillOfMaterials\":\"{wood.Key}\",\"Qty\":10,\"DamagedQty\":1}}],\"DirectExpenseItems\":[{{\"Account\":\"{labour.Key}\",\"Amount\":50}}],"
            + $"\"IndirectExpenseItems\":[{{\"Account\":\"{overheads.Key}\",\"Amount\":30}}],\"ExpectedProfit\":40}}");
        Assert.Contains("W1 - Wood", form);
        Assert.Contains("M43-1", list);
        var view = await View(list, "/mushak43-view");
        Assert.Contains("BIN-0001", view);
        // Rows before the first numbered row belong to the form's header, so they are skipped, and
        // the numbered row becomes rows[0].
        var rows = Rows(view).SkipWhile(x => x[0] != "1").ToArray();
        // 10 kg of wood at its purchase price of 20, 1 of them wasted (10%); beside it the overheads, then the labour and the profit.
        Assert.Equal(["1", "C1", "C1 - Chair", "pcs", "W1 - Wood - kg", "10", "200.00", "1", "10.00", "Overheads", "30.00", ""], rows[0]);
        Assert.Equal(["Labour", "", "50.00", "", "", "", "", ""], rows[1]);
        Assert.Equal(["", "", "", "", "", "Profit", "40.00", ""], rows[2]);
        // 250.00 equals the 200 of wood plus the 50 of labour, and 70.00 equals the 30 of
        // overheads plus the 40 of profit.
        Assert.Equal(["Total :", "", "", "250.00", "", "", "", "70.00", ""], rows[3]);
    }

    /// <summary>
    /// Form 6.2.1 lists each purchase and sale of the chair in the period, with the opening and
    /// closing stock and value of each row.
    /// </summary>
    [Fact]
    public async Task Mushak621RegistersWhatWasBoughtAndSoldOfTheItemWithTheRunningStock()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business);
        await server.Save(new SupplierForm { FileID = business }, $"{{\"Name\":\"Timber Co\",\"Address\":\"Khulna\",\"CustomFields\":{{\"{SupplierBin}\":\"BIN-0003\"}}}}");
        var supplier = ApplicationData.Get(business).OfType<Supplier>().Single();
        // 10 chairs are bought at 60, for 600, before the sale, so the sale row opens with a stock
        // of 10.
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"PI-1\",\"Lines\":[{{\"Item\":\"{chair.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":60}}]}}");
        await SellChairs(business, customer);
        var (list, form) = await CreateFromList(business, "/mushak621s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{chair.Key}\",\"Description\":\"January\"}}");
        Assert.Contains("C1 - Chair", form);
        Assert.Contains("January", list);
        var view = await View(list, "/mushak621-view");
        var rows = Rows(view);
        // Bought 10 at 60; sold 2 for 200, with supplementary duty of 20 (10%) and VAT of 33; 8 left.
        Assert.Equal(["1", "2026-01-10", "0", "0.00", "10", "600.00", "10", "600.00", "Timber Co", "Khulna", "BIN-0003", "PI-1", "2026-01-10"], rows.Single(x => x[0] == "1")[..13]);
        // Row 2 opens from row 1's closing figures: 10 chairs worth 600.00.
        Assert.Equal(["10", "600.00", "", "", "10", "600.00"], rows.Single(x => x[0] == "2")[2..8]);
        Assert.Equal(["2", "200.00", "20.00", "33.00", "Acme Ltd", "Chittagong", "BIN-0002", "INV-1", "2026-01-20", "8", "400.00", "SalesInvoice"], rows.Single(x => x[0] == "2")[14..]);
        // Cells 13 to 16 of the total row add up the sales: 2 chairs, 200.00 of value, 20.00 of
        // duty and 33.00 of VAT.
        Assert.Equal(["2", "200.00", "20.00", "33.00"], rows.Single(x => x[0] == "Total :")[13..17]);
    }

    /// <summary>The number format's mask drops the zero before the decimal point ("#,###.00" prints 0.5 as ".50"): the forms put it back.</summary>
    [Fact]
    public async Task AmountsUnderOneKeepTheirLeadingZero()
    {
        var business = await NewBusiness();
        // 0.025 kg of wood at 20 is 0.5, so the materials cell and the total both test the leading
        // zero. The lists of expenses are left empty.
        var (list, _) = await CreateFromList(business, "/mushak43s", $"{{\"IssueDate\":\"2026-01-05\",\"Reference\":\"M43-2\",\"FinishedInventoryItem\":\"{chair.Key}\","
            + $"\"BillOfMaterials\":[{{\"BillOfMaterials\":\"{wood.Key}\",\"Qty\":0.025,\"DamagedQty\":0}}],\"DirectExpenseItems\":[],\"IndirectExpenseItems\":[]}}");
        var rows = Rows(await View(list, "/mushak43-view")).SkipWhile(x => x[0] != "1").ToArray();
        Assert.Equal("0.50", rows[0][6]);
        Assert.Equal("0.50", rows.Single(x => x[0] == "Total :")[3]);
    }

    /// <summary>In Bengali the forms print from their Bengali templates, with the same figures.</summary>
    [Fact]
    public async Task InBengaliTheFormPrintsFromItsBengaliTemplate()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business);
        var invoice = await SellChairs(business, customer);
        var (list, _) = await CreateFromList(business, "/mushak63s", $"{{\"Reference\":\"M63-2\",\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{invoice.Key}\"}}");
        // Posts the language choice through the server's shared client. Location is the page to
        // return to.
        Task Switch(string language) => server.Client.PostAsync(new ZaldaFen.HttpHandlers.SwitchLanguage().ToUrl(),
            new FormUrlEncodedContent(new Dictionary<string, string> { ["Language"] = language, ["Location"] = "/" }));
        string view;
        // The finally block sets English again even if fetching the view fails. Otherwise the
        // shared client would stay in Bengali for the other tests in this collection.
        try
        {
            await Switch("বাংলা");
            view = await View(list, "/mushak63-view");
        }
        finally
        {
            await Switch("English");
        }
        // Text from the Bengali template must be present, and the English title must be absent.
        Assert.Contains("কর চালানপত্র", view);
        Assert.DoesNotContain("Tax Invoice", view);
        // Cell 12 is the line's total with VAT, 253.00, the same as in the English print.
        Assert.Equal("253.00", Rows(view).Single(x => x[0] == "1")[12]);
    }

    /// <summary>A register of a period in which the item neither came in nor went out prints nothing.</summary>
    [Fact]
    public async Task ARegisterOfAPeriodWithoutTheItemPrintsNothing()
    {
        var business = await NewBusiness();
        await SellChairs(business, await NewCustomer(business), "2026-02-10");
        // The only sale is dated after the end of the register's period, so the chair has no rows
        // in that period.
        var (list, _) = await CreateFromList(business, "/mushak621s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{chair.Key}\"}}");
        // The closing quote makes the match the template's attribute value, so the check is that
        // the template markup itself is not on the page.
        Assert.DoesNotContain("htmlTemplateMushak_6_2_1\"", await View(list, "/mushak621-view"));
    }

    /// <summary>Nor does the register of an item that did not move in a period in which other items did.</summary>
    [Fact]
    public async Task ARegisterOfAPeriodInWhichOnlyOtherItemsMovedPrintsNothing()
    {
        var business = await NewBusiness();
        await SellChairs(business, await NewCustomer(business));
        var (list, _) = await CreateFromList(business, "/mushak621s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{wood.Key}\"}}");
        // The status is checked so that a page with nothing printed cannot pass by being an error
        // page.
        var response = await server.Client.GetAsync(Links(list).Single(x => Path(x) == "/mushak621-view"));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.DoesNotContain("htmlTemplateMushak_6_2_1\"", await response.Content.ReadAsStringAsync());
    }

    /// <summary>10 kg of wood bought at 20 with VAT 15%; 4 kg made into 2 chairs.</summary>
    async Task<Supplier> BuyWoodAndMakeChairs(string business)
    {
        // Sets up a supplier with a BIN and a purchase of 10 kg of wood at 20 with VAT, giving 200
        // plus 30. Then a production order uses 4 kg of the wood to make 2 chairs.
        await server.Save(new SupplierForm { FileID = business }, $"{{\"Name\":\"Timber Co\",\"Address\":\"Khulna\",\"CustomFields\":{{\"{SupplierBin}\":\"BIN-0003\"}}}}");
        var supplier = ApplicationData.Get(business).OfType<Supplier>().Single();
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"PI-1\",\"Lines\":[{{\"Item\":\"{wood.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":20,\"TaxCode\":\"{vat.Key}\"}}]}}");
        await server.Save(new ProductionOrderForm { FileID = business }, $"{{\"Date\":\"2026-01-15\",\"Reference\":\"PO-1\",\"FinishedInventoryItem\":\"{chair.Key}\",\"Qty\":2,\"BillOfMaterials\":[{{\"BillOfMaterials\":\"{wood.Key}\",\"Qty\":4}}]}}");
        return supplier;
    }

    /// <summary>
    /// Form 6.1 lists the purchases of an item. When the item is made in production, the form also
    /// shows the materials that production used.
    /// </summary>
    [Fact]
    public async Task Mushak61RegistersThePurchasesOfTheItem()
    {
        var business = await NewBusiness();
        await BuyWoodAndMakeChairs(business);
        var (list, form) = await CreateFromList(business, "/mushak61s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{wood.Key}\",\"Description\":\"January\"}}");
        Assert.Contains("W1 - Wood", form);
        Assert.Contains("January", list);
        // Bought 10 for 200 with VAT of 30; none used: 10 and 200 at the close.
        var row = Rows(await View(list, "/mushak61-view")).Single(x => x[0] == "1");
        Assert.Equal(["Timber Co", "Khulna", "BIN-0003"], row[6..9]);
        // The 30 of VAT is 15% of 200. Nothing is used, so the closing stock stays at 10 kg and
        // 200.00.
        Assert.Equal(["10", "200", "0", "30", "10", "200.00", "0", "0.00", "10", "200.00", "PurchaseInvoice"], row[10..]);
        // The register of the chairs shows what their production used: 4 kg of wood at its cost of 80.
        var (chairs, _) = await CreateFromList(business, "/mushak61s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{chair.Key}\",\"Description\":\"Chairs\"}}");
        // The list now has two rows, the wood's register and the chairs' register, so Single would
        // fail. Last takes the chairs' register, which is the later one on the list.
        row = Rows(await server.Client.GetStringAsync(Links(chairs).Where(x => Path(x) == "/mushak61-view").Last())).Single(x => x[0] == "1");
        // row[4][..7] keeps just the production order's reference and its separator. The 80.00 is
        // 4 kg of wood at 20.
        Assert.Equal(["PO-1 — ", "4", "80.00", "ProductionOrder"], [row[4][..7], row[16], row[17], row[20]]);
    }

    /// <summary>An invoice of wood and chairs: only its wood line goes in the wood's register.</summary>
    [Fact]
    public async Task Mushak61RegistersOnlyTheLinesOfTheItem()
    {
        var business = await NewBusiness();
        // This purchase invoice has no supplier. It holds a wood line and a chair line.
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"IssueDate\":\"2026-01-10\",\"Reference\":\"PI-2\",\"Lines\":[{{\"Item\":\"{wood.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":20}},{{\"Item\":\"{chair.Key}\",\"Qty\":5,\"PurchaseUnitPrice\":100}}]}}");
        var (list, _) = await CreateFromList(business, "/mushak61s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{wood.Key}\"}}");
        var rows = Rows(await View(list, "/mushak61-view"));
        Assert.Equal(["10", "200"], rows.Single(x => x[0] == "1")[10..12]);
        // No second row means the chair line was left out of the wood's register.
        Assert.DoesNotContain(rows, x => x[0] == "2");
    }

    /// <summary>
    /// Form 6.2 lists what was made and what was sold of an item, with the stock and value after
    /// each row.
    /// </summary>
    [Fact]
    public async Task Mushak62RegistersWhatWasMadeAndSoldOfTheItem()
    {
        var business = await NewBusiness();
        await BuyWoodAndMakeChairs(business);
        await SellChairs(business, await NewCustomer(business));
        var (list, form) = await CreateFromList(business, "/mushak62s", $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Item\":\"{chair.Key}\",\"Description\":\"January\"}}");
        Assert.Contains("C1 - Chair", form);
        Assert.Contains("January", list);
        var rows = Rows(await View(list, "/mushak62-view"));
        // 2 chairs made at the cost of the 4 kg of wood (80), then sold for 200 with supplementary duty of 20 and VAT of 33.
        Assert.Equal(["0", "0", "2", "80.00", "2", "80.00"], rows.Single(x => x[0] == "1")[2..8]);
        Assert.Equal(["2", "80.00", "0", "0.00", "2", "80.00", "Acme Ltd", "Chittagong", "BIN-0002"], rows.Single(x => x[0] == "2")[2..11]);
        // The closing value of -120.00 is the 80 of production less the 200 of the sale, after all
        // 2 chairs are sold.
        Assert.Equal(["2", "200", "20", "33", "0", "-120.00", "SalesInvoice"], rows.Single(x => x[0] == "2")[14..]);
    }

    /// <summary>A new business, with no number format set, prints the amounts as plain numbers.</summary>
    [Fact]
    public async Task WithoutANumberFormatAmountsArePlainNumbers()
    {
        // Neither a DateAndNumberFormat nor a BaseCurrency is saved here, only the account, the
        // tax code and the chair. Amounts therefore print as 200, not 200.00.
        var business = await server.NewBusiness();
        ApplicationData.Process(business, [sales, vat, chair]);
        var invoice = await SellChairs(business, await NewCustomer(business));
        // The customer key is read from the invoice, which NewCustomer filled in before SellChairs
        // saved it.
        var (list, _) = await CreateFromList(business, "/mushak63s", $"{{\"Reference\":\"M63-3\",\"Customer\":\"{invoice.Customer}\",\"SalesInvoice\":\"{invoice.Key}\"}}");
        Assert.Equal(["200", "", "200", "10%", "20", "15%", "33", "253"], Rows(await View(list, "/mushak63-view")).Single(x => x[0] == "1")[5..]);
    }
}
