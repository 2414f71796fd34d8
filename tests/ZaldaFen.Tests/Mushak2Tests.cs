using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s;

/// <summary>The Mushak (VAT) forms 6.4 to 6.10, each made from its list and printed from its view, in one business each.</summary>
[Collection(nameof(Server))]
public class Mushak2Tests(Server server)
{
    // The business's BIN and a customer's, kept in custom fields of fixed keys.
    const string BusinessBin = "8987235c-6236-4317-94c6-b1cefadfbb5d", CustomerBin = "5730592d-e968-45c8-91d8-ff2b31738fc2";

    /// <summary>A business with its base currency (2 decimals) and numbers grouped by threes, as the views read them.</summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        var details = ApplicationData.Get(business).Single<BusinessDetails>();
        details.CustomFields = new() { [new Guid(BusinessBin)] = "000111222-0101" };
        var parts = new MemoryStream();
        ProtoBuf.Serializer.Serialize(parts, new DateAndNumberFormat.NumberFormatParts { GroupSeparator = ",", GroupSizes = [3] });
        ApplicationData.Process(business, [details,
            new BaseCurrency { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(BaseCurrency)), DecimalPlaces = 2 },
            new DateAndNumberFormat { Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(DateAndNumberFormat)), NumberFormat = Convert.ToBase64String(parts.ToArray()) }]);
        return business;
    }

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    static string Path(string url) => url.Split('?')[0];

    /// <summary>Opens the list, its New button's form (which must offer the options given), saves the record there and opens the view of the one row.</summary>
    async Task<string> CreateAndView(string list, string json, params string[] options)
    {
        var page = await server.Client.GetStringAsync(list);
        var form = Links(page).First(x => Path(x).EndsWith("-form"));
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
        File.WriteAllText("/tmp/mush2/v64.html", view);
        Assert.Contains("htmlTemplateMushak_6_4", view);
        Assert.Contains("Acme Ltd", view);
        Assert.Contains("999888777-0202", view);
        Assert.Contains("000111222-0101", view);
        Assert.Contains("PO-7 — ", view);
        Assert.Matches(@">Steel</td> <td[^>]*>Rolled kg</td> <td[^>]*>2.5</td>", view);
        Assert.Matches(@">Bolt</td> <td[^>]*> pcs</td> <td[^>]*>4</td>", view);
        Assert.Matches(@"Total :</td> <td[^>]*>6.5</td>", view);
    }
}
