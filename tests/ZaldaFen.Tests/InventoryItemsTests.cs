/*
 * Works inventory items through the forms a user fills in, such as invoices, orders, goods
 * receipts, delivery notes, transfers, write-offs and production orders. It then checks the
 * quantities, average costs and costs of sale that the item pages and reports derive from them.
 * NewBusiness gives each test a fresh business holding the item Widget (W-1), the customer Carla
 * and the supplier Sam, and Buy and Sell post one-line invoices for that item. Text reduces a page
 * to its words and numbers, so a table row reads as one space-separated string, and Follow opens a
 * link the page offers, the way a user drills down.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;
using ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;
using ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.Projects;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.InventoryLocations;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.NonInventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.Suppliers;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryWriteOffs;

/// <summary>Inventory items as a user works them: bought, sold, ordered, and the pages that add up their quantities and cost.</summary>
[Collection(nameof(Server))]
public class InventoryItemsTests(Server server)
{
    /// <summary>
    /// Posts json as the Json field of any handler's form through Server.Save.
    /// </summary>
    Task<HttpResponseMessage> Save(HttpFramework.HttpHandler form, string json) => server.Save(form, json);

    static string Path(string url) => url.Split('?')[0];

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>The text of the page, tags dropped, blanks made one.</summary>
    static string Text(string page) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline), "<[^>]+>", " ")), "\\s+", " ");

    /// <summary>
    /// Saves, then returns the single record of type T that matches which. Single throws unless
    /// exactly one matches, so the predicate must pick out only the record just saved.
    /// </summary>
    async Task<T> New<T>(string business, HttpFramework.HttpHandler form, string json, Func<T, bool> which) where T : TwoAccountsWebdotNet.Model.Object
    {
        await Save(form, json);
        return ApplicationData.Get(business).OfType<T>().Single(which);
    }

    /// <summary>
    /// Id is the business's FileID, which every URL in these tests carries.
    /// </summary>
    record Business(string Id, InventoryItem Item, Customer Customer, Supplier Supplier);

    /// <summary>
    /// Creates the item, then the customer, then the supplier, each through its own form, and
    /// returns them together.
    /// </summary>
    async Task<Business> NewBusiness(string code = "W-1")
    {
        var business = await server.NewBusiness();
        var item = await New<InventoryItem>(business, new InventoryItemForm { FileID = business }, $"{{\"Name\":\"Widget\",\"ItemCode\":\"{code}\"}}", x => x.ItemCode == code);
        var customer = await New<Customer>(business, new CustomerForm { FileID = business }, "{\"Name\":\"Carla\"}", x => x.Name == "Carla");
        var supplier = await New<Supplier>(business, new SupplierForm { FileID = business }, "{\"Name\":\"Sam\"}", x => x.Name == "Sam");
        return new(business, item, customer, supplier);
    }

    /// <summary>
    /// The reference is "P" plus the date, so purchases made on different days get distinct
    /// references.
    /// </summary>
    Task Buy(Business b, string date, decimal qty, decimal price) => Save(new PurchaseInvoiceForm { FileID = b.Id },
        $"{{\"Supplier\":\"{b.Supplier.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"P{date}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":{qty},\"PurchaseUnitPrice\":{price}}}]}}");

    /// <summary>
    /// Every sale is priced at 50 a unit.
    /// </summary>
    Task Sell(Business b, string date, decimal qty) => Save(new SalesInvoiceForm { FileID = b.Id },
        $"{{\"Customer\":\"{b.Customer.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"S{date}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":{qty},\"SalesUnitPrice\":50}}]}}");

    /// <summary>
    /// Buying 10 at 10 (100) and 10 at 14 (140) gives 20 units costing 240, an average of 12.
    /// Selling 5 leaves 15 units worth 180. The purchase order of 7 and the sales order of 3 are
    /// not fulfilled, so they show as 7 to receive and 3 to deliver.
    /// </summary>
    [Fact]
    public async Task ItemBoughtTwiceAndSoldOnceShowsItsQuantitiesAverageCostAndTheCostOfTheSale()
    {
        var b = await NewBusiness();
        await Buy(b, "2026-02-01", 10, 10);
        await Buy(b, "2026-02-02", 10, 14);
        await Sell(b, "2026-02-03", 5);
        await Save(new PurchaseOrderForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-04\",\"Reference\":\"PO-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":7,\"PurchaseUnitPrice\":10}}]}}");
        await Save(new SalesOrderForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"Date\":\"2026-02-04\",\"Reference\":\"SO-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":3,\"SalesUnitPrice\":50}}]}}");

        var tab = await Get(new InventoryItems { FileID = b.Id });
        // Qty on hand, to receive, to deliver, average cost and total cost.
        Assert.Contains("Widget 15 7 3 12.00 180.00", Text(tab));
        // The on-hand drill-down lists the newest first with running quantities: 20 after the
        // second purchase, then 15 after the sale.
        Assert.Contains("02/03/2026 Sales Invoice Carla W-1 - Widget 15 Edit View 02/02/2026 Purchase Invoice W-1 - Widget Sam 20", await Follow(tab, "/inventory-item-qty-on-hand"));
        Assert.Contains("Sales Order W-1 - Widget Carla 3 0 3", await Follow(tab, "/inventory-item-qty-to-deliver"));
        Assert.Contains("Purchase Order W-1 - Widget Sam 7 0 7", await Follow(tab, "/inventory-item-qty-to-receive"));
        // The sale is costed at 12 a unit: it takes 60 off the 240 the purchases cost.
        Assert.Contains("Sales Invoice -5 12 180 Edit View 02/02/2026 Purchase Invoice 10 14 240 Edit View 02/01/2026 Purchase Invoice 10 10 100", await Follow(tab, "/inventory-item-transactions"));
    }

    /// <summary>The profit and loss statement takes the cost of the goods sold, on its built-in account, off the sales.</summary>
    [Fact]
    public async Task TheProfitAndLossStatementShowsTheCostOfGoodsSold()
    {
        var b = await NewBusiness();
        await Buy(b, "2026-02-01", 10, 10);
        await Sell(b, "2026-02-03", 5);
        // The report is stored directly with one period, February 2026. Five units sold at 50 make
        // 250 of sales, and their cost at 10 each is 50, leaving a net profit of 200.
        var report = new ProfitAndLossStatement { Key = Guid.NewGuid(), Periods = [new() { FromDate = new(2026, 2, 1), ToDate = new(2026, 2, 28) }] };
        ApplicationData.Process(b.Id, [report]);
        var view = Text(await Get(new ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement.ProfitAndLossStatementView { FileID = b.Id, Key = report.Key }));
        Assert.Contains("Inventory - cost (50.00)", view);
        Assert.Contains("Net profit (loss) 200.00", view);
    }

    /// <summary>
    /// Fails the test unless the page answers 200, and returns its raw HTML.
    /// </summary>
    async Task<string> Get(HttpFramework.HttpHandler page)
    {
        var response = await server.Client.GetAsync(page.ToUrl());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>The text of the page a link of this one opens.</summary>
    async Task<string> Follow(string page, string path)
    {
        // Takes the first link on the page with that path; First throws if the page offers none.
        var response = await server.Client.GetAsync(Links(page).First(x => Path(x) == path));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return Text(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SaleOfMoreThanIsHeldShowsTheInsufficientQuantityAndCostsOnlyWhatIsHeld()
    {
        var b = await NewBusiness();
        // Only 7 are held when 10 are sold.
        await Buy(b, "2026-02-01", 7, 10);
        await Sell(b, "2026-02-02", 10);
        var page = Text(await Get(new InventoryItemTransactions { FileID = b.Id, InventoryItem = b.Item.Key }));
        // Insufficient qty -3, qty costed -7 at 10: nothing is left of the 70.
        Assert.Contains("Sales Invoice -3 -7 10 0", page);
        // An item that tracks no quantity to receive counts the invoice, not the goods receipt, by location and in its drill-down.
        await Save(new InventoryLocationForm { FileID = b.Id }, "{\"Name\":\"Shop\"}");
        // By location the quantity is 7 bought less 10 sold, which is -3. Had this receipt of 7
        // been counted, the figure would be 4.
        await Save(new GoodsReceiptForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-01\",\"Reference\":\"GR-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":7}}]}}");
        var byLocation = await server.Client.GetStringAsync(Links(await Get(new InventoryItems { FileID = b.Id })).First(x => Path(x) == "/inventory-item-obsolete-qty-on-hand"));
        Assert.Contains("Unspecified location -3", Text(byLocation));
        var drillDown = await Follow(byLocation, "/inventory-item-obsolete-qty-on-hand-transactions");
        Assert.Contains("Qty on hand: -3", drillDown);
        Assert.DoesNotContain("Goods Receipt ", drillDown);
    }

    [Fact]
    public async Task TransferMovesQuantityBetweenLocationsAndWriteOffLowersIt()
    {
        var b = await NewBusiness();
        // The settings page links to the inventory locations list, whose heading and New button
        // are checked.
        var locations = await Follow(await Get(new Settings { FileID = b.Id }), "/inventory-locations");
        Assert.Contains("Inventory Locations New Inventory Location", locations);
        var shop = await New<InventoryLocation>(b.Id, new InventoryLocationForm { FileID = b.Id }, "{\"Name\":\"Shop\"}", x => x.Name == "Shop");
        var store = await New<InventoryLocation>(b.Id, new InventoryLocationForm { FileID = b.Id }, "{\"Name\":\"Store\"}", x => x.Name == "Store");
        // The item is saved again with TrackQuantityToReceive set, before anything is bought.
        await Save(new InventoryItemForm { FileID = b.Id, Key = b.Item.Key }, $"{{\"Name\":\"Widget\",\"ItemCode\":\"W-1\",\"TrackQuantityToReceive\":true}}");
        await Buy(b, "2026-02-01", 10, 12);
        // The 10 received go into Shop. The transfer then moves 4 to Store and the write-off takes
        // 1 from Store, leaving Shop 6 and Store 3. One unit at 12 comes off the 120, which leaves
        // 108.
        await Save(new GoodsReceiptForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-01\",\"Reference\":\"GR-1\",\"InventoryLocation\":\"{shop.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":10}}]}}");
        await Save(new InventoryTransferForm { FileID = b.Id }, $"{{\"Date\":\"2026-02-02\",\"Reference\":\"T-1\",\"InventoryLocation\":\"{shop.Key}\",\"ToInventoryLocation\":\"{store.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":4}}]}}");
        await Save(new InventoryWriteOffForm { FileID = b.Id }, $"{{\"Date\":\"2026-02-03\",\"Reference\":\"W-1\",\"InventoryLocation\":\"{store.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":1}}]}}");
        var tab = await Get(new InventoryItems { FileID = b.Id });
        // 9 left of the 10 bought (the write-off took 12 off the 120), 9 by location, none to receive from Sam.
        Assert.Contains("Widget 9 0 0 12.00 108.00 9 0", Text(tab));
        var byLocation = await Follow(tab, "/inventory-item-obsolete-qty-on-hand");
        Assert.Contains("Shop 6 Store 3", byLocation);
        Assert.Contains("Inventory Transfer 4", Text(await Get(new InventoryItemObsoleteQtyOnHandTransactions { FileID = b.Id, InventoryItem = b.Item.Key, InventoryLocation = store.Key })));
        var writeOff = ApplicationData.Get(b.Id).OfType<InventoryWriteOff>().Single();
        var view = Text(await Get(new InventoryWriteOffView { FileID = b.Id, Key = writeOff.Key }));
        // The write-off view shows the one unit at its cost of 12.00.
        Assert.Contains("1 W-1 Widget 12.00", view);
        Assert.Contains("Inventory Write-offs", view);
        Assert.Contains("02/02/2026 Shop Store W-1 - Widget", Text(await Get(new InventoryTransfers { FileID = b.Id })));
        var transfer = ApplicationData.Get(b.Id).OfType<InventoryTransfer>().Single();
        Assert.Contains("W-1 Widget 4 From Shop To Store", Text(await Get(new InventoryTransferView { FileID = b.Id, Key = transfer.Key })));
    }

    [Fact]
    public async Task GoodsReceiptsAndDeliveryNotesOfOrdersCountInStockAndShowWhatIsLeftToReceiveAndDeliver()
    {
        var b = await NewBusiness();
        await Save(new PurchaseOrderForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-01\",\"Reference\":\"PO-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":10}}]}}");
        await Save(new SalesOrderForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"Date\":\"2026-02-01\",\"Reference\":\"SO-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":5,\"SalesUnitPrice\":50}}]}}");
        var (po, so) = (ApplicationData.Get(b.Id).OfType<PurchaseOrder>().Single(), ApplicationData.Get(b.Id).OfType<SalesOrder>().Single());
        // The receipt of 6 is against the order of 10 and the delivery of 2 against the order of
        // 5. That leaves 6 less 2, or 4, on hand, 10 less 6, or 4, to receive, and 5 less 2, or 3,
        // to deliver.
        await Save(new GoodsReceiptForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"PurchaseOrder\":\"{po.Key}\",\"Date\":\"2026-02-02\",\"Reference\":\"GR-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":6}}]}}");
        await Save(new DeliveryNoteForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"SalesOrder\":\"{so.Key}\",\"DeliveryDate\":\"2026-02-03\",\"Reference\":\"DN-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":2}}]}}");
        var tab = await Get(new InventoryItems { FileID = b.Id });
        // 6 received less 2 delivered on hand, 4 left to receive, 3 to deliver.
        Assert.Contains("Widget 4 4 3", Text(tab));
        Assert.Contains("Delivery Note W-1 - Widget", await Follow(tab, "/inventory-item-qty-on-hand"));
        var toReceive = await Get(new InventoryItemQtyToReceive { FileID = b.Id, InventoryItem = b.Item.Key });
        Assert.Contains("Purchase Order W-1 - Widget Sam 10 6 4", Text(toReceive));
        Assert.Contains("GR-1", await Follow(toReceive, "/inventory-item-qty-to-receive-transactions"));
        var toDeliver = await Get(new InventoryItemQtyToDeliver { FileID = b.Id, InventoryItem = b.Item.Key });
        Assert.Contains("Sales Order W-1 - Widget Carla 5 2 3", Text(toDeliver));
        Assert.Contains("DN-1", await Follow(toDeliver, "/inventory-item-qty-to-deliver-transactions"));
        // Another order's delivery note is not one of this order's.
        await Save(new SalesOrderForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"Date\":\"2026-02-04\",\"Reference\":\"SO-2\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":1,\"SalesUnitPrice\":50}}]}}");
        var so2 = ApplicationData.Get(b.Id).OfType<SalesOrder>().Single(x => x.Reference == "SO-2");
        await Save(new DeliveryNoteForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"SalesOrder\":\"{so2.Key}\",\"DeliveryDate\":\"2026-02-05\",\"Reference\":\"DN-2\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":1}}]}}");
        // The delivery drill-down is filtered by sales order, so DN-2, made against SO-2, must not
        // appear under SO-1.
        Assert.DoesNotContain("DN-2", await Get(new InventoryItemQtyToDeliverTransactions { FileID = b.Id, InventoryItem = b.Item.Key, SalesOrder = so.Key }));
    }

    [Fact]
    public async Task ItemsTrackingQuantitiesShowWhatIsLeftToReceiveBySupplierAndToDeliverByCustomer()
    {
        var b = await NewBusiness();
        // Both tracking flags are set on the item before it is bought or sold.
        await Save(new InventoryItemForm { FileID = b.Id, Key = b.Item.Key }, "{\"Name\":\"Widget\",\"ItemCode\":\"W-1\",\"TrackQuantityToReceive\":true,\"TrackQuantityToDeliver\":true}");
        await Buy(b, "2026-02-01", 10, 10);
        await Sell(b, "2026-02-02", 5);
        // Receiving 4 and delivering 2 leave 2 by location. The 5 sold less the 2 delivered leave
        // 3 to deliver to Carla, and the 10 bought less the 4 received leave 6 to receive from
        // Sam.
        await Save(new GoodsReceiptForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-03\",\"Reference\":\"GR-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":4}}]}}");
        await Save(new DeliveryNoteForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"DeliveryDate\":\"2026-02-04\",\"Reference\":\"DN-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":2}}]}}");
        var tab = await Get(new InventoryItems { FileID = b.Id });
        // On hand what was received less what was delivered; 3 to deliver to Carla, 6 to receive from Sam.
        Assert.Contains("Widget 5 0 0 10.00 50.00 2 3 6", Text(tab));
        Assert.Contains("Sam 6", await Follow(tab, "/inventory-item-obsolete-qty-to-receive"));
        var toDeliver = await server.Client.GetStringAsync(Links(tab).First(x => Path(x) == "/inventory-item-obsolete-qty-to-deliver"));
        Assert.Contains("Carla 3", Text(toDeliver));
        Assert.Contains("Delivery Note 3 Edit View 02/02/2026 Sales Invoice 5", await Follow(toDeliver, "/inventory-item-obsolete-qty-to-deliver-transactions"));
        Assert.Contains("Unspecified location 2", await Follow(tab, "/inventory-item-obsolete-qty-on-hand"));
    }

    [Fact]
    public async Task NonInventoryItemOnAnInvoiceLinePostsToTheAccountItNames()
    {
        var b = await NewBusiness();
        // A profit and loss account is stored for the service's WhenSold field to name.
        var fees = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Consulting fees" };
        ApplicationData.Process(b.Id, [fees]);
        var service = await New<NonInventoryItem>(b.Id, new NonInventoryItemForm { FileID = b.Id },
            $"{{\"Name\":\"Consulting\",\"Code\":\"C-1\",\"WhenSold\":\"{fees.Key}\",\"HasDefaultSalesUnitPrice\":true,\"DefaultSalesUnitPrice\":80}}", x => x.Code == "C-1");
        var settings = await Get(new Settings { FileID = b.Id });
        Assert.Contains("Non-Inventory Items New Non-Inventory Item Search", await Follow(settings, "/non-inventory-items"));
        Assert.Contains("Consulting 80.00", Text(await Get(new NonInventoryItems { FileID = b.Id })));
        await Save(new SalesInvoiceForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"IssueDate\":\"2026-02-01\",\"Reference\":\"S-1\",\"Lines\":[{{\"Item\":\"{service.Key}\",\"Qty\":2,\"SalesUnitPrice\":80}}]}}");
        // The cost-of-goods-sold lines include one for the service. Two units at 80 make 160,
        // which is posted as -160 to the account WhenSold names. The line's Qty is -2, so it is
        // negated to compare with 2.
        var line = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(b.Id).CalculateInventoryCostOfGoodsSold().Single(x => x.Item?.Key == service.Key);
        Assert.Equal((fees.Key, -160m, 2m), (line.GeneralLedgerAccount.Key, line.BaseAmount, -line.Qty.Value));
    }

    /// <summary>The View cell of each list of records opens the record's own page.</summary>
    [Fact]
    public async Task EachListsViewCellOpensItsRecordPage()
    {
        var b = await NewBusiness();
        await Save(new NonInventoryItemForm { FileID = b.Id }, "{\"Name\":\"Consulting\"}");
        await Save(new ZaldaFen.HttpHandlers.Businesses.Business.Employees.EmployeeForm { FileID = b.Id }, "{\"Name\":\"Ann Lee\"}");
        // Each list is opened, its first view link is followed, and the page's title must read the
        // record's name followed by "— View".
        foreach (var (list, view, name) in new (HttpFramework.HttpHandler, string, string)[] { (new InventoryItems { FileID = b.Id }, "/inventory-item-view", "Widget"),
            (new NonInventoryItems { FileID = b.Id }, "/non-inventory-item-view", "Consulting"), (new Suppliers { FileID = b.Id }, "/supplier-view", "Sam"),
            (new ZaldaFen.HttpHandlers.Businesses.Business.Employees.Employees { FileID = b.Id }, "/employee-view", "Ann Lee") })
            Assert.Contains($"{name} — View", await Follow(await Get(list), view));
    }

    [Fact]
    public async Task ProductionOrderMakesTheFinishedItemOfItsComponentsCostAndRaisesItsStage()
    {
        var b = await NewBusiness();
        var kit = await New<InventoryItem>(b.Id, new InventoryItemForm { FileID = b.Id }, "{\"Name\":\"Kit\",\"ItemCode\":\"K-1\"}", x => x.ItemCode == "K-1");
        await Buy(b, "2026-02-01", 10, 12);
        // Four widgets at 12, that is 48, go into 2 kits, so each kit costs 24. That leaves 6
        // widgets worth 72 of the 120 bought.
        await Save(new ProductionOrderForm { FileID = b.Id }, $"{{\"Date\":\"2026-02-02\",\"Reference\":\"PR-1\",\"FinishedInventoryItem\":\"{kit.Key}\",\"Qty\":2,\"BillOfMaterials\":[{{\"BillOfMaterials\":\"{b.Item.Key}\",\"Qty\":4}}]}}");
        var tab = await Get(new InventoryItems { FileID = b.Id });
        // The 4 widgets used (48) make the 2 kits.
        Assert.Contains("Kit 2 0 0 24.00 48.00", Text(tab));
        Assert.Contains("Widget 6 0 0 12.00 72.00", Text(tab));
        var onHand = Text(await Get(new InventoryItemQtyOnHand { FileID = b.Id, InventoryItem = b.Item.Key }));
        Assert.Contains("Production Order W-1 - Widget 6 Edit View 02/01/2026 Purchase Invoice W-1 - Widget Sam 10", onHand);
        Assert.Contains("Production Order 2 24 48", Text(await Get(new InventoryItemTransactions { FileID = b.Id, InventoryItem = kit.Key })));
        // Both are at stage 1: the kit must come above its component.
        var stages = await Follow(tab, "/inventory-item-production-stages");
        Assert.Contains("K-1 Kit 1 2", stages);
        var url = Links(await Get(new InventoryItems { FileID = b.Id })).First(x => Path(x) == "/inventory-item-production-stages");
        // Posting the kit's key to the stages page raises the kit to stage 2, above its component
        // at stage 1. After that the list no longer offers the stages link.
        await server.Client.PostAsync(url, new FormUrlEncodedContent([new("Keys", kit.Key.ToString())]));
        Assert.Equal(2, ApplicationData.Get(b.Id).SingleOrDefault<InventoryItem>(kit.Key).ProductionStage);
        Assert.DoesNotContain("/inventory-item-production-stages", Links(await Get(new InventoryItems { FileID = b.Id })).Select(Path));
    }

    [Fact]
    public async Task FindAndMergeJoinsTwoItemsOfOneCode()
    {
        var b = await NewBusiness();
        // A second item shares the code W-1. Ten units of Widget are bought and 3 are sold as the
        // copy.
        var copy = await New<InventoryItem>(b.Id, new InventoryItemForm { FileID = b.Id }, "{\"Name\":\"Widget copy\",\"ItemCode\":\"W-1\"}", x => x.Name == "Widget copy");
        await Buy(b, "2026-02-01", 10, 10);
        await Save(new SalesInvoiceForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"IssueDate\":\"2026-02-02\",\"Reference\":\"S-1\",\"Lines\":[{{\"Item\":\"{copy.Key}\",\"Qty\":3,\"SalesUnitPrice\":50}}]}}");
        var tab = await Get(new InventoryItems { FileID = b.Id });
        var url = Links(tab).First(x => Path(x) == "/inventory-items-find-and-merge");
        var page = Text(await server.Client.GetStringAsync(url));
        Assert.Contains("Widget copy", page);
        // Posting the code to the find-and-merge page merges the two items and answers with a
        // redirect. One item is left, the invoice line now points to it, and it holds 10 less 3,
        // or 7.
        var merged = await server.Client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { ["Name"] = "W-1" }));
        Assert.Equal(HttpStatusCode.Found, merged.StatusCode);
        var item = Assert.Single(ApplicationData.Get(b.Id).OfType<InventoryItem>());
        Assert.Equal(item.Key, ApplicationData.Get(b.Id).OfType<SalesInvoice>().Single().Lines[0].Item);
        Assert.Contains("Widget 7", Text(await Get(new InventoryItems { FileID = b.Id })));
    }

    [Fact]
    public async Task ProjectCollectsTheCostOfTheGoodsItSold()
    {
        var b = await NewBusiness();
        var project = await New<Project>(b.Id, new ProjectForm { FileID = b.Id }, "{\"Name\":\"Alpha\"}", x => x.Name == "Alpha");
        await Buy(b, "2026-02-01", 10, 12);
        // Three units sold at 50 bring in 150 to the project, at a cost of 3 times 12, or 36,
        // leaving 114.
        await Save(new SalesInvoiceForm { FileID = b.Id }, $"{{\"Customer\":\"{b.Customer.Key}\",\"IssueDate\":\"2026-02-02\",\"Reference\":\"S-1\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":3,\"SalesUnitPrice\":50,\"Project\":\"{project.Key}\"}}]}}");
        var projects = await Get(new Projects { FileID = b.Id });
        Assert.Contains("Alpha 150.00 36.00 114.00", Text(projects));
        Assert.Contains("Sales Invoice", await Follow(projects, "/project-incurred-cost-transactions"));
    }
}
