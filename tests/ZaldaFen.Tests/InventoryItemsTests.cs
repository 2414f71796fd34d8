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
    Task<HttpResponseMessage> Save(HttpFramework.HttpHandler form, string json) => server.Save(form, json);

    static string Path(string url) => url.Split('?')[0];

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>The text of the page, tags dropped, blanks made one.</summary>
    static string Text(string page) => Regex.Replace(WebUtility.HtmlDecode(Regex.Replace(Regex.Replace(page, "<(script|style)[^>]*>.*?</\\1>", " ", RegexOptions.Singleline), "<[^>]+>", " ")), "\\s+", " ");

    async Task<T> New<T>(string business, HttpFramework.HttpHandler form, string json, Func<T, bool> which) where T : TwoAccountsWebdotNet.Model.Object
    {
        await Save(form, json);
        return ApplicationData.Get(business).OfType<T>().Single(which);
    }

    record Business(string Id, InventoryItem Item, Customer Customer, Supplier Supplier);

    async Task<Business> NewBusiness(string code = "W-1")
    {
        var business = await server.NewBusiness();
        var item = await New<InventoryItem>(business, new InventoryItemForm { FileID = business }, $"{{\"Name\":\"Widget\",\"ItemCode\":\"{code}\"}}", x => x.ItemCode == code);
        var customer = await New<Customer>(business, new CustomerForm { FileID = business }, "{\"Name\":\"Carla\"}", x => x.Name == "Carla");
        var supplier = await New<Supplier>(business, new SupplierForm { FileID = business }, "{\"Name\":\"Sam\"}", x => x.Name == "Sam");
        return new(business, item, customer, supplier);
    }

    Task Buy(Business b, string date, decimal qty, decimal price) => Save(new PurchaseInvoiceForm { FileID = b.Id },
        $"{{\"Supplier\":\"{b.Supplier.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"P{date}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":{qty},\"PurchaseUnitPrice\":{price}}}]}}");

    Task Sell(Business b, string date, decimal qty) => Save(new SalesInvoiceForm { FileID = b.Id },
        $"{{\"Customer\":\"{b.Customer.Key}\",\"IssueDate\":\"{date}\",\"Reference\":\"S{date}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":{qty},\"SalesUnitPrice\":50}}]}}");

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
        Assert.Contains("02/03/2026 Sales Invoice Carla W-1 - Widget 15 Edit View 02/02/2026 Purchase Invoice W-1 - Widget Sam 20", await Follow(tab, "/inventory-item-qty-on-hand"));
        Assert.Contains("Sales Order W-1 - Widget Carla 3 0 3", await Follow(tab, "/inventory-item-qty-to-deliver"));
        Assert.Contains("Purchase Order W-1 - Widget Sam 7 0 7", await Follow(tab, "/inventory-item-qty-to-receive"));
        // The sale is costed at 12 a unit: it takes 60 off the 240 the purchases cost.
        Assert.Contains("Sales Invoice -5 12 180 Edit View 02/02/2026 Purchase Invoice 10 14 240 Edit View 02/01/2026 Purchase Invoice 10 10 100", await Follow(tab, "/inventory-item-transactions"));
    }

    async Task<string> Get(HttpFramework.HttpHandler page)
    {
        var response = await server.Client.GetAsync(page.ToUrl());
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>The text of the page a link of this one opens.</summary>
    async Task<string> Follow(string page, string path)
    {
        var response = await server.Client.GetAsync(Links(page).First(x => Path(x) == path));
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return Text(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task SaleOfMoreThanIsHeldShowsTheInsufficientQuantityAndCostsOnlyWhatIsHeld()
    {
        var b = await NewBusiness();
        await Buy(b, "2026-02-01", 7, 10);
        await Sell(b, "2026-02-02", 10);
        var page = Text(await Get(new InventoryItemTransactions { FileID = b.Id, InventoryItem = b.Item.Key }));
        // Insufficient qty -3, qty costed -7 at 10: nothing is left of the 70.
        Assert.Contains("Sales Invoice -3 -7 10 0", page);
    }

    [Fact]
    public async Task TransferMovesQuantityBetweenLocationsAndWriteOffLowersIt()
    {
        var b = await NewBusiness();
        var (shop, store) = (new InventoryLocation { Key = Guid.NewGuid(), Name = "Shop" }, new InventoryLocation { Key = Guid.NewGuid(), Name = "Store" });
        ApplicationData.Process(b.Id, [shop, store]);
        await Save(new InventoryItemForm { FileID = b.Id, Key = b.Item.Key }, $"{{\"Name\":\"Widget\",\"ItemCode\":\"W-1\",\"TrackQuantityToReceive\":true}}");
        await Buy(b, "2026-02-01", 10, 12);
        await Save(new GoodsReceiptForm { FileID = b.Id }, $"{{\"Supplier\":\"{b.Supplier.Key}\",\"Date\":\"2026-02-01\",\"Reference\":\"GR-1\",\"InventoryLocation\":\"{shop.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":10}}]}}");
        await Save(new InventoryTransferForm { FileID = b.Id }, $"{{\"Date\":\"2026-02-02\",\"Reference\":\"T-1\",\"InventoryLocation\":\"{shop.Key}\",\"ToInventoryLocation\":\"{store.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":4}}]}}");
        await Save(new InventoryWriteOffForm { FileID = b.Id }, $"{{\"Date\":\"2026-02-03\",\"Reference\":\"W-1\",\"InventoryLocation\":\"{store.Key}\",\"Lines\":[{{\"Item\":\"{b.Item.Key}\",\"Qty\":1}}]}}");
        var byLocation = Text(await Get(new InventoryItemObsoleteQtyOnHand { FileID = b.Id, InventoryItem = b.Item.Key }));
        Assert.Contains("Shop 6 Store 3", byLocation);
        Assert.Contains("Inventory Transfer 4", Text(await Get(new InventoryItemObsoleteQtyOnHandTransactions { FileID = b.Id, InventoryItem = b.Item.Key, InventoryLocation = store.Key })));
        var writeOff = ApplicationData.Get(b.Id).OfType<InventoryWriteOff>().Single();
        var view = Text(await Get(new InventoryWriteOffView { FileID = b.Id, Key = writeOff.Key }));
        Assert.Contains("1 W-1 Widget 12.00", view);
        Assert.Contains("Inventory Write-offs", view);
        // 9 left of the 10 bought: the write-off took 12 off the 120.
        Assert.Contains("Widget 9 0 0 12.00 108.00", Text(await Get(new InventoryItems { FileID = b.Id })));
        Assert.Contains("02/02/2026 Shop Store W-1 - Widget", Text(await Get(new InventoryTransfers { FileID = b.Id })));
    }
}
