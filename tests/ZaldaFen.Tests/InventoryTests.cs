using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>The inventory pages and the tabs a business shows, as a user works them, in one business each.</summary>
[Collection(nameof(Server))]
public class InventoryTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    static string Path(string url) => url.Split('?')[0];

    /// <summary>The start page's Customize opens CustomizeMenu with every tab ticked; unticking Inventory Items and saving takes that tab off the tab bar.</summary>
    [Fact]
    public async Task CustomizeHidesATab()
    {
        var business = await NewBusiness();
        var start = new TwoAccountsInit { FileID = business }.ToUrl();
        var page = await server.Client.GetStringAsync(start);
        Assert.Contains("/inventory-items", Links(page).Select(Path));
        var customize = Links(page).Single(x => Path(x) == "/customize-menu");
        var form = await server.Client.GetStringAsync(customize);
        Assert.Contains("Folders", form);
        var json = "{" + string.Join(",", typeof(Tabs).GetFields().Where(x => x.FieldType == typeof(bool)).Select(x => $"\"{x.Name}\":{(x.Name == "InventoryItems" ? "false" : "true")}")) + "}";
        await server.Client.PostAsync(customize, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));
        page = await server.Client.GetStringAsync(start);
        Assert.DoesNotContain("/inventory-items", Links(page).Select(Path));
        Assert.Contains("/inventory-transfers", Links(page).Select(Path));
        Assert.False(ApplicationData.Get(business).OfType<Tabs>().Single().InventoryItems);
    }
}
