using System.Text.RegularExpressions;

[Collection(nameof(Server))]
public class SiteMapTests(Server server)
{
    // /site-map's table names, beside each record type, its edit form and its view, found by VueForm<>, View<> and the rest.
    [Fact]
    public async Task SiteMapNamesEachRecordsFormAndView()
    {
        var page = await server.Client.GetStringAsync("/site-map");
        Assert.Matches(new Regex(@"<td>TwoAccountsWebdotNet\.Model\.SalesInvoice</td><td>.*?SalesInvoiceForm.*?</td><td>.*?SalesInvoiceView.*?</td>"), page);
    }

    static string[] Stylesheets(string page) => Regex.Matches(page, "<link rel=\"stylesheet\" type=\"text/css\" href=\"([^\"]*)\"").Select(x => x.Groups[1].Value).ToArray();

    // The stylesheets /site-map links are served; the business pages link Bootstrap's and Font Awesome's the same way, and Font Awesome's finds its fonts.
    [Fact]
    public async Task TheStylesheetsThePagesLinkAreServedAndFontAwesomeFindsItsFonts()
    {
        var sheets = Stylesheets(await server.Client.GetStringAsync("/site-map"));
        Assert.Equal(3, sheets.Length);
        foreach (var sheet in sheets)
            Assert.Equal(System.Net.HttpStatusCode.OK, (await server.Client.GetAsync(sheet)).StatusCode);
        var settings = new ZaldaFen.HttpHandlers.Businesses.Business.Settings.Settings { FileID = await server.NewBusiness() };
        Assert.Equal(sheets[..2], Stylesheets(await server.Client.GetStringAsync(settings.ToUrl())));
        var fonts = Regex.Matches(await server.Client.GetStringAsync(sheets[0]), @"url\(([^)]*)\)").Select(x => x.Groups[1].Value).ToArray();
        Assert.Contains("../webfonts/fa-solid-900.woff2", fonts);
        foreach (var font in fonts)
            Assert.Equal(System.Net.HttpStatusCode.OK, (await server.Client.GetAsync(new Uri(new Uri(server.Client.BaseAddress, sheets[0]), font))).StatusCode);
    }
}
