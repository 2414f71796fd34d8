using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes;
using ZaldaFen.HttpHandlers;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.DebitNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak610s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak65s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak66s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak68s;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;

/// <summary>The Mushak (VAT) forms 6.4 to 6.10, each made from its list and printed from its view, in one business each.</summary>
[Collection(nameof(Server))]
public class Mushak2Tests(Server server)
{
    // The business's BIN and a customer's, kept in custom fields of fixed keys.
    const string BusinessBin = "8987235c-6236-4317-94c6-b1cefadfbb5d", CustomerBin = "5730592d-e968-45c8-91d8-ff2b31738fc2", SupplierBin = "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40";
    // The supplementary duty rate (percent) of an inventory item and of a non-inventory item, in their custom fields.
    const string ItemDuty = "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca", NonInventoryItemDuty = "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc";

    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" }, purchases = new() { Key = Guid.NewGuid(), Name = "Purchases" };
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 15%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 15 };
    // Cement bears 10% supplementary duty; transport a duty that is no number, which counts as none.
    readonly InventoryItem cement = new() { Key = Guid.NewGuid(), Name = "Cement", UnitName = "bag", CustomFields = new() { [new Guid(ItemDuty)] = "10" } };
    readonly NonInventoryItem transport = new() { Key = Guid.NewGuid(), Name = "Transport", CustomFields = new() { [new Guid(NonInventoryItemDuty)] = "n/a" } };

    /// <summary>A business with its base currency (2 decimals) and numbers grouped by threes, as the views read them.</summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        var details = ApplicationData.Get(business).Single<BusinessDetails>();
        details.CustomFields = new() { [new Guid(BusinessBin)] = "000111222-0101" };
        var parts = new MemoryStream();
        ProtoBuf.Serializer.Serialize(parts, new DateAndNumberFormat.NumberFormatParts { GroupSeparator = ",", GroupSizes = [3] });
        ApplicationData.Process(business, [details, sales, purchases, vat, cement, transport,
            new BaseCurrency { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BaseCurrency)), DecimalPlaces = 2 },
            new DateAndNumberFormat { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(DateAndNumberFormat)), NumberFormat = Convert.ToBase64String(parts.ToArray()) }]);
        return business;
    }

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    static string Path(string url) => url.Split('?')[0];

    async Task<Supplier> NewSupplier(string business)
    {
        await server.Save(new SupplierForm { FileID = business }, $"{{\"Name\":\"Rahim Traders\",\"Address\":\"Chattogram\",\"CustomFields\":{{\"{SupplierBin}\":\"555444333-0303\"}}}}");
        return ApplicationData.Get(business).OfType<Supplier>().Single();
    }

    async Task<Customer> NewCustomer(string business)
    {
        await server.Save(new CustomerForm { FileID = business }, $"{{\"Name\":\"Acme Ltd\",\"BillingAddress\":\"Dhaka\",\"CustomFields\":{{\"{CustomerBin}\":\"999888777-0202\"}}}}");
        return ApplicationData.Get(business).OfType<Customer>().Single();
    }

    /// <summary>A document line of an item on an account, taxed with VAT 15% unless untaxed.</summary>
    string Line(IItem item, Guid account, decimal qty, decimal price, string priceField, bool taxed = true) =>
        $"{{\"Account\":\"{account}\",\"Item\":\"{item.Key}\",\"Qty\":{qty},\"{priceField}\":{price}" + (taxed ? $",\"TaxCode\":\"{vat.Key}\"" : "") + "}";

    /// <summary>A purchase invoice PI-1 from the supplier: 4 bags of cement at 250 (1,000) and transport for 200, both with VAT.</summary>
    async Task<PurchaseInvoice> NewPurchaseInvoice(string business, Supplier supplier)
    {
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-02-10\",\"Reference\":\"PI-1\",\"Lines\":["
            + Line(cement, purchases.Key, 4, 250, "PurchaseUnitPrice") + "," + Line(transport, purchases.Key, 1, 200, "PurchaseUnitPrice") + "]}");
        return ApplicationData.Get(business).OfType<PurchaseInvoice>().Single();
    }

    /// <summary>Opens the list, its New button's form (which must offer the options given), saves the record there and opens the view of the one row.</summary>
    async Task<string> CreateAndView(string list, string json, params string[] options)
    {
        var page = await server.Client.GetStringAsync(list);
        var form = Links(page).First(x => Path(x).EndsWith("-form") && Path(x) != "/change-password-form");
        var html = await server.Client.GetStringAsync(form);
        foreach (var option in options)
            Assert.Contains(option, html);
        await server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));
        page = await server.Client.GetStringAsync(list);
        var view = Regex.Matches(page, "<a href=\"([^\"]*)\">View</a>").Single().Groups[1].Value;
        return await server.Client.GetStringAsync(WebUtility.HtmlDecode(view));
    }

    /// <summary>6.4: the bill of materials of the production order sent to a customer, each material with its description, unit and quantity, and their total.</summary>
    [Fact]
    public async Task Mushak64ListsTheMaterialsOfTheProductionOrder()
    {
        var business = await NewBusiness();
        InventoryItem steel = new() { Key = Guid.NewGuid(), Name = "Steel", UnitName = "kg", HasDefaultLineDescription = true, DefaultLineDescription = "Rolled" },
            bolt = new() { Key = Guid.NewGuid(), Name = "Bolt", UnitName = "pcs" }, frame = new() { Key = Guid.NewGuid(), Name = "Frame" };
        ApplicationData.Process(business, [steel, bolt, frame]);
        await server.Save(new CustomerForm { FileID = business }, $"{{\"Name\":\"Acme Ltd\",\"BillingAddress\":\"Dhaka\",\"CustomFields\":{{\"{CustomerBin}\":\"999888777-0202\"}}}}");
        var customer = ApplicationData.Get(business).OfType<Customer>().Single();
        await server.Save(new ProductionOrderForm { FileID = business }, $"{{\"Date\":\"2026-03-05\",\"Reference\":\"PO-7\",\"Description\":\"Frames for Acme\",\"FinishedInventoryItem\":\"{frame.Key}\",\"Qty\":10,"
            + $"\"BillOfMaterials\":[{{\"BillOfMaterials\":\"{steel.Key}\",\"Qty\":2.5}},{{\"BillOfMaterials\":\"{bolt.Key}\",\"Qty\":4}}]}}");
        var order = ApplicationData.Get(business).OfType<ProductionOrder>().Single();
        var view = await CreateAndView(new Mushak64s { FileID = business }.ToUrl(),
            $"{{\"Reference\":\"M64-1\",\"ProductionOrder\":\"{order.Key}\",\"Contractor\":\"Customer\",\"Customer\":\"{customer.Key}\"}}",
            ">Customer<", ">Supplier<", ">Other<", "Frames for Acme", "Acme Ltd");
        Assert.Contains("htmlTemplateMushak_6_4", view);
        Assert.Contains("Acme Ltd", view);
        Assert.Contains("999888777-0202", view);
        Assert.Contains("000111222-0101", view);
        Assert.Contains("PO-7 — ", view);
        Assert.Matches(@">Steel</td> <td[^>]*>Rolled kg</td> <td[^>]*>2.5</td>", view);
        Assert.Matches(@">Bolt</td> <td[^>]*> pcs</td> <td[^>]*>4</td>", view);
        Assert.Matches(@"Total :</td> <td[^>]*>6.5</td>", view);
    }

    /// <summary>
    /// 6.6: the VAT deducted at source from a purchase invoice. Each line's value takes its supplementary duty
    /// (cement 1,000 + 10% = 1,100, transport 200 + none), the VAT is 15% of that (165 + 30), shown with the supplier's
    /// BIN and the number and date of the supplier's Mushak 6.3.
    /// </summary>
    [Fact]
    public async Task Mushak66CertifiesTheVatOfThePurchaseInvoice()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        var invoice = await NewPurchaseInvoice(business, supplier);
        var view = await CreateAndView(new Mushak66s { FileID = business }.ToUrl(),
            $"{{\"Date\":\"2026-02-15\",\"Reference\":\"C-66\",\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\",\"Mushak63Received\":true,\"Mushak63ReceivedNumber\":\"63-55\",\"Mushak63ReceivedIssueDate\":\"2026-02-10\"}}",
            "Rahim Traders", invoice.Key.ToString());
        Assert.Contains("htmlTemplateMushak_6_6", view);
        Assert.Contains("C-66", view);
        Assert.Matches(@">1</td> <td[^>]*>Rahim Traders</td> <td[^>]*>555444333-0303</td> <td[^>]*>63-55</td> <td[^>]*>02/10/2026</td> <td[^>]*>1,300.00</td> <td[^>]*>195.00</td> <td[^>]*>195.00</td>", view);
        Assert.Matches(@"Total :</td> <td[^>]*>1,300.00</td> <td[^>]*>195.00</td> <td[^>]*>195.00</td>", view);
    }

    /// <summary>
    /// 6.7: a credit note against a sales invoice, beside what the invoice supplied: 10 bags at 100 (1,000, duty 100,
    /// VAT 15% of 1,100 = 165) and the 2 bags credited (200, duty 20, VAT 33), with the vehicle the record names.
    /// </summary>
    [Fact]
    public async Task Mushak67SetsTheCreditNoteAgainstItsInvoice()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business);
        ApplicationData.Process(business, cement);
        await server.Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-02-01\",\"Reference\":\"SI-9\",\"Lines\":[{Line(cement, sales.Key, 10, 100, "SalesUnitPrice")}]}}");
        var invoice = ApplicationData.Get(business).OfType<SalesInvoice>().Single();
        await server.Save(new CreditNoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{invoice.Key}\",\"IssueDate\":\"2026-02-20\",\"Reference\":\"CN-3\",\"Description\":\"Damaged bags\",\"Lines\":[{Line(cement, sales.Key, 2, 100, "SalesUnitPrice")}]}}");
        var note = ApplicationData.Get(business).OfType<CreditNote>().Single();
        var view = await CreateAndView(new Mushak67s { FileID = business }.ToUrl(),
            $"{{\"Reference\":\"M67-1\",\"Customer\":\"{customer.Key}\",\"CreditNote\":\"{note.Key}\",\"CustomFields\":{{\"75d29fa8-2dce-4450-a450-0273c6e946fc\":\"Truck DHA-1234\"}}}}",
            "Acme Ltd", note.Key.ToString());
        Assert.Contains("htmlTemplateMushak_6_7", view);
        Assert.Contains("Truck DHA-1234", view);
        Assert.Contains("999888777-0202", view);
        Assert.Contains("CN-3 — ", view);
        Assert.Matches(@">SI-9 — [^<]*</td> <td[^>]*>Damaged bags</td> <td[^>]*>1,000.00</td> <td[^>]*>10</td> <td[^>]*>165.00</td> <td[^>]*>100.00</td> <td[^>]*>200.00</td> <td[^>]*>2</td> <td[^>]*>33.00</td> <td[^>]*>20.00</td>", view);
    }

    /// <summary>
    /// 6.8: a debit note against a purchase invoice: the invoice's 4 bags and transport (1,200, duty 100, VAT 15% of
    /// 1,300 = 195) beside the bag returned (250, duty 25, VAT 41.25).
    /// </summary>
    [Fact]
    public async Task Mushak68SetsTheDebitNoteAgainstItsInvoice()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        var invoice = await NewPurchaseInvoice(business, supplier);
        await server.Save(new DebitNoteForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\",\"IssueDate\":\"2026-02-25\",\"Reference\":\"DN-4\",\"Description\":\"Torn bag\",\"Lines\":[{Line(cement, purchases.Key, 1, 250, "PurchaseUnitPrice")}]}}");
        var note = ApplicationData.Get(business).OfType<DebitNote>().Single();
        var view = await CreateAndView(new Mushak68s { FileID = business }.ToUrl(),
            $"{{\"Reference\":\"M68-1\",\"Supplier\":\"{supplier.Key}\",\"DebitNote\":\"{note.Key}\"}}",
            "Rahim Traders", note.Key.ToString());
        Assert.Contains("htmlTemplateMushak_6_8", view);
        Assert.Contains("555444333-0303", view);
        Assert.Matches(@">PI-1 — [^<]*</td> <td[^>]*>Torn bag</td> <td[^>]*>1,200.00</td> <td[^>]*>5</td> <td[^>]*>195.00</td> <td[^>]*>100.00</td> <td[^>]*>250.00</td> <td[^>]*>1</td> <td[^>]*>41.25</td> <td[^>]*>25.00</td>", view);
    }

    /// <summary>
    /// 6.10: the purchases and sales of the period of more than Tk 200,000: a purchase of 250,000 and a sale of 300,000
    /// are listed with their parties; a purchase of 150,000 and a sale after the period are not.
    /// </summary>
    [Fact]
    public async Task Mushak610ListsTheInvoicesOverTwoLakh()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        var customer = await NewCustomer(business);
        foreach (var (reference, amount) in new[] { ("PI-BIG", 250000), ("PI-SMALL", 150000) })
            await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-03-10\",\"Reference\":\"{reference}\",\"Lines\":[{Line(cement, purchases.Key, 1, amount, "PurchaseUnitPrice", false)}]}}");
        foreach (var (reference, date) in new[] { ("SI-BIG", "2026-03-12"), ("SI-LATE", "2026-04-02") })
            await server.Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"{reference}\",\"Lines\":[{Line(transport, sales.Key, 1, 300000, "SalesUnitPrice", false)}]}}");
        var view = await CreateAndView(new Mushak610s { FileID = business }.ToUrl(), "{\"Description\":\"March\",\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-31\"}");
        Assert.Contains("htmlTemplateMushak_6_10", view);
        Assert.Matches(@">1</td> <td[^>]*>PI-BIG — [^<]*</td> <td[^>]*>03/10/2026</td> <td[^>]*>250,000</td> <td[^>]*>Rahim Traders</td> <td[^>]*>Chattogram</td> <td[^>]*>555444333-0303</td>", view);
        Assert.Matches(@">1</td> <td[^>]*>SI-BIG — [^<]*</td> <td[^>]*>03/12/2026</td> <td[^>]*>300,000</td> <td[^>]*>Acme Ltd</td> <td[^>]*>Dhaka</td> <td[^>]*>999888777-0202</td>", view);
        Assert.DoesNotContain("PI-SMALL", view);
        Assert.DoesNotContain("SI-LATE", view);
    }

    /// <summary>
    /// 6.5: goods moved between two of the business's locations, each valued at its item's sales price with its
    /// tax code's VAT: 4 bags of cement at 250 (1,000, VAT 150) and 2 rods at 120.50 (241, VAT 36.15).
    /// </summary>
    [Fact]
    public async Task Mushak65ValuesTheGoodsTransferred()
    {
        var business = await NewBusiness();
        InventoryLocation factory = new() { Key = Guid.NewGuid(), Name = "Factory" }, depot = new() { Key = Guid.NewGuid(), Name = "Depot" };
        InventoryItem bag = new() { Key = Guid.NewGuid(), Name = "Cement", UnitName = "bag", HasDefaultSalesUnitPrice = true, DefaultSalesUnitPrice = 250, HasDefaultTaxCode = true, DefaultTaxCode = vat.Key },
            rod = new() { Key = Guid.NewGuid(), ItemCode = "R1", Name = "Rod", UnitName = "pcs", HasDefaultSalesUnitPrice = true, DefaultSalesUnitPrice = 120.5m, HasDefaultTaxCode = true, DefaultTaxCode = vat.Key };
        ApplicationData.Process(business, [factory, depot, bag, rod]);
        await server.Save(new InventoryTransferForm { FileID = business }, $"{{\"Date\":\"2026-03-02\",\"Reference\":\"TR-5\",\"InventoryLocation\":\"{factory.Key}\",\"ToInventoryLocation\":\"{depot.Key}\","
            + $"\"Lines\":[{{\"Item\":\"{bag.Key}\",\"Qty\":4,\"LineDescription\":\"Sealed\"}},{{\"Item\":\"{rod.Key}\",\"Qty\":2}}]}}");
        var transfer = ApplicationData.Get(business).OfType<InventoryTransfer>().Single();
        var view = await CreateAndView(new Mushak65s { FileID = business }.ToUrl(),
            $"{{\"IssueDate\":\"2026-03-02\",\"Reference\":\"M65-1\",\"InventoryTransfer\":\"{transfer.Key}\"}}", transfer.Key.ToString());
        Assert.Contains("htmlTemplateMushak_6_5", view);
        Assert.Contains(": Factory<", view);
        Assert.Contains(": Depot<", view);
        Assert.Contains("TR-5 — ", view);
        Assert.Matches(@">1</td> <td[^>]*>Cement \(bag\)</td> <td[^>]*>4</td> <td[^>]*>1,000.00</td> <td[^>]*>150.00</td> <td[^>]*>Sealed</td>", view);
        Assert.Matches(@">2</td> <td[^>]*>R1 - Rod \(pcs\)</td> <td[^>]*>2</td> <td[^>]*>241.00</td> <td[^>]*>36.15</td>", view);
        Assert.Matches(@"Total :</td> <td[^>]*>6</td> <td[^>]*>1,241.00</td> <td[^>]*>186.15</td>", view);
    }

    /// <summary>A production order of 0.5 kg of steel, and a 6.4 of it with a contractor of the kind given.</summary>
    async Task<string> Mushak64View(string business, string contractor)
    {
        InventoryItem steel = new() { Key = Guid.NewGuid(), Name = "Steel", UnitName = "kg" };
        var order = new ProductionOrder { Key = Guid.NewGuid(), Date = new DateTime(2026, 3, 5), Reference = "PO-8", BillOfMaterials = [new() { BillOfMaterials = steel.Key, Qty = 0.5m }] };
        ApplicationData.Process(business, [steel, order]);
        return await CreateAndView(new Mushak64s { FileID = business }.ToUrl(), $"{{\"Reference\":\"M64-2\",\"ProductionOrder\":\"{order.Key}\",{contractor}}}");
    }

    /// <summary>
    /// The contractor of a 6.4 is a supplier (with the supplier's BIN and address) or, for Other, the name, BIN and address
    /// typed on the record.
    /// </summary>
    [Fact]
    public async Task Mushak64NamesASupplierOrAnyOtherContractor()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        var view = await Mushak64View(business, $"\"Contractor\":\"Supplier\",\"Supplier\":\"{supplier.Key}\"");
        Assert.Contains(": Rahim Traders<", view);
        Assert.Contains(": 555444333-0303<", view);
        Assert.Contains(": Chattogram<", view);

        business = await NewBusiness();
        view = await Mushak64View(business, "\"Contractor\":\"Other\",\"Contact\":\"Karim Works\",\"OtherContactBin\":\"123123123-0404\",\"OtherContactAddress\":\"Khulna\"");
        Assert.Contains(": Karim Works<", view);
        Assert.Contains(": 123123123-0404<", view);
        Assert.Contains(": Khulna<", view);
    }

    /// <summary>In Bengali the views print the Bengali form: the 6.4 with its Bengali title and headings.</summary>
    [Fact]
    public async Task InBengaliTheFormIsPrintedInBengali()
    {
        var business = await NewBusiness();
        var switchLanguage = new SwitchLanguage().ToUrl();
        try
        {
            await server.Client.PostAsync(switchLanguage, new FormUrlEncodedContent(new Dictionary<string, string> { ["Language"] = "বাংলা", ["Location"] = "/" }));
            var view = await Mushak64View(business, "\"Contractor\":\"Other\",\"Contact\":\"Karim Works\"");
            Assert.Contains("চুক্তিভিত্তিক উৎপাদনের চালানপত্র", view);
            Assert.Contains("মূসক-6.4", view);
            Assert.DoesNotContain("Challan of Contractual Production", view);
        }
        finally
        {
            await server.Client.PostAsync(switchLanguage, new FormUrlEncodedContent(new Dictionary<string, string> { ["Language"] = "English", ["Location"] = "/" }));
        }
        Assert.Equal("en", Languages.GetLanguage());
    }

    /// <summary>
    /// A form prints nothing when its document has nothing to set out: a 6.7 of a credit note that names no sales
    /// invoice, and a 6.10 of a period without an invoice over Tk 200,000.
    /// </summary>
    [Fact]
    public async Task NothingIsPrintedWithoutTheDocumentsAFormSetsOut()
    {
        var business = await NewBusiness();
        var customer = await NewCustomer(business);
        await server.Save(new CreditNoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-02-20\",\"Reference\":\"CN-5\",\"Lines\":[{Line(cement, sales.Key, 2, 100, "SalesUnitPrice")}]}}");
        var note = ApplicationData.Get(business).OfType<CreditNote>().Single();
        var view = await CreateAndView(new Mushak67s { FileID = business }.ToUrl(), $"{{\"Reference\":\"M67-2\",\"Customer\":\"{customer.Key}\",\"CreditNote\":\"{note.Key}\"}}");
        Assert.DoesNotContain("htmlTemplateMushak_6_7\"", view);
        Assert.DoesNotContain("printDivMushak", view);

        await server.Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-03-12\",\"Reference\":\"SI-1\",\"Lines\":[{Line(transport, sales.Key, 1, 200000, "SalesUnitPrice", false)}]}}");
        view = await CreateAndView(new Mushak610s { FileID = business }.ToUrl(), "{\"Description\":\"March\",\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-31\"}");
        Assert.DoesNotContain("htmlTemplateMushak_6_10\"", view);
    }

    /// <summary>An amount under one keeps its leading zero where the number format would drop it: VAT of 15% on 3 is 0.45, not .45.</summary>
    [Fact]
    public async Task AnAmountUnderOneKeepsItsLeadingZero()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-02-10\",\"Reference\":\"PI-2\",\"Lines\":[{Line(transport, purchases.Key, 1, 3, "PurchaseUnitPrice")}]}}");
        var invoice = ApplicationData.Get(business).OfType<PurchaseInvoice>().Single();
        var view = await CreateAndView(new Mushak66s { FileID = business }.ToUrl(), $"{{\"Date\":\"2026-02-15\",\"Reference\":\"C-67\",\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\"}}");
        Assert.Matches(@"Total :</td> <td[^>]*>3.00</td> <td[^>]*>0.45</td> <td[^>]*>0.45</td>", view);
    }

    /// <summary>
    /// A line without a tax code bears no VAT, and the forms print its figures: the 6.6 of an untaxed purchase of 4 bags
    /// at 250 (1,000 + 10% duty = 1,100), the 6.8 of a bag of it returned (250, duty 25) and the 6.7 of 2 of 10 untaxed bags
    /// sold at 100 credited (200, duty 20).
    /// </summary>
    [Fact]
    public async Task AnUntaxedLineBearsNoVat()
    {
        var business = await NewBusiness();
        var supplier = await NewSupplier(business);
        var customer = await NewCustomer(business);
        await server.Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-02-10\",\"Reference\":\"PI-3\",\"Lines\":[{Line(cement, purchases.Key, 4, 250, "PurchaseUnitPrice", false)}]}}");
        var invoice = ApplicationData.Get(business).OfType<PurchaseInvoice>().Single();
        var view = await CreateAndView(new Mushak66s { FileID = business }.ToUrl(), $"{{\"Date\":\"2026-02-15\",\"Reference\":\"C-69\",\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\"}}");
        Assert.Matches(@"Total :</td> <td[^>]*>1,100.00</td> <td[^>]*>0.00</td> <td[^>]*>0.00</td>", view);

        await server.Save(new DebitNoteForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"PurchaseInvoice\":\"{invoice.Key}\",\"IssueDate\":\"2026-02-25\",\"Reference\":\"DN-5\",\"Description\":\"Torn bag\",\"Lines\":[{Line(cement, purchases.Key, 1, 250, "PurchaseUnitPrice", false)}]}}");
        var debitNote = ApplicationData.Get(business).OfType<DebitNote>().Single();
        view = await CreateAndView(new Mushak68s { FileID = business }.ToUrl(), $"{{\"Reference\":\"M68-2\",\"Supplier\":\"{supplier.Key}\",\"DebitNote\":\"{debitNote.Key}\"}}");
        Assert.Matches(@">Torn bag</td> <td[^>]*>1,000.00</td> <td[^>]*>4</td> <td[^>]*>0.00</td> <td[^>]*>100.00</td> <td[^>]*>250.00</td> <td[^>]*>1</td> <td[^>]*>0.00</td> <td[^>]*>25.00</td>", view);

        await server.Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-03-01\",\"Reference\":\"SI-8\",\"Lines\":[{Line(cement, sales.Key, 10, 100, "SalesUnitPrice", false)}]}}");
        var sale = ApplicationData.Get(business).OfType<SalesInvoice>().Single();
        await server.Save(new CreditNoteForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"SalesInvoice\":\"{sale.Key}\",\"IssueDate\":\"2026-03-20\",\"Reference\":\"CN-6\",\"Description\":\"Damaged bags\",\"Lines\":[{Line(cement, sales.Key, 2, 100, "SalesUnitPrice", false)}]}}");
        var creditNote = ApplicationData.Get(business).OfType<CreditNote>().Single();
        view = await CreateAndView(new Mushak67s { FileID = business }.ToUrl(), $"{{\"Reference\":\"M67-3\",\"Customer\":\"{customer.Key}\",\"CreditNote\":\"{creditNote.Key}\"}}");
        Assert.Matches(@">Damaged bags</td> <td[^>]*>1,000.00</td> <td[^>]*>10</td> <td[^>]*>0.00</td> <td[^>]*>100.00</td> <td[^>]*>200.00</td> <td[^>]*>2</td> <td[^>]*>0.00</td> <td[^>]*>20.00</td>", view);
    }

    /// <summary>The business's Settings page and its Mushaks page link to the list of each of these forms.</summary>
    [Fact]
    public async Task TheSettingsAndMushaksPagesLinkEachForm()
    {
        var business = await NewBusiness();
        foreach (var page in new HttpFramework.HttpHandler[] { new ZaldaFen.HttpHandlers.Businesses.Business.Settings.Settings { FileID = business }, new ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushaks { FileID = business } })
        {
            var links = Links(await server.Client.GetStringAsync(page.ToUrl())).Select(Path);
            foreach (var list in new[] { "/mushak64s", "/mushak65s", "/mushak66s", "/mushak67s", "/mushak68s", "/mushak610s" })
                Assert.Contains(list, links);
        }
    }
}
