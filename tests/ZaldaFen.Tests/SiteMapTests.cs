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
}
