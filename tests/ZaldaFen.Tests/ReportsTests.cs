using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;

/// <summary>The reports as a user opens them, in one business each.</summary>
[Collection(nameof(Server))]
public class ReportsTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    // The Reports tab names every report, the financial statements among them.
    [Fact]
    public async Task ReportsTabListsEveryReport()
    {
        var page = await server.Client.GetStringAsync(new Reports { FileID = await NewBusiness() }.ToUrl());
        foreach (var name in new[] { "TrialBalance", "BalanceSheet", "ProfitAndLossStatement", "CashFlowStatement", "GeneralLedgerTransactions" })
            // A report that is built links its list.
            Assert.Matches($"<li>(<a [^>]*>)?{System.Text.RegularExpressions.Regex.Escape(TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(name))}(</a>)?</li>", page);
        Assert.Equal(Reports.Names.Length, System.Text.RegularExpressions.Regex.Matches(page[page.IndexOf("</h1>")..], "<li>").Count);
        // Report optimizations open the list of optimizations, each of which lists its reports.
        Assert.Contains("href=\"/report-optimizations?", page);
    }

    /// <summary>A report's form shows its options as set: an enum by name, so its list shows the value, and a list of keys as a list box of those records.</summary>
    [Fact]
    public async Task AReportFormOffersItsOptionsAsSet()
    {
        var business = await NewBusiness();
        var shop = new InventoryLocation { Key = Guid.NewGuid(), Name = "Shop" };
        var report = new InventoryQuantityByLocation { Key = Guid.NewGuid(), CustomInventoryLocations = true, InventoryLocations = [shop.Key] };
        var balance = new TrialBalance { Key = Guid.NewGuid(), AccountingMethod = TwoAccountsWebdotNet.Model.Enums.AccountingBasis.CashBasis };
        ApplicationData.Process(business, [shop, report, balance]);
        var form = System.Net.WebUtility.HtmlDecode(await server.Client.GetStringAsync(new ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation.InventoryQuantityByLocationForm { FileID = business, Key = report.Key }.ToUrl()));
        Assert.Matches($"<select multiple=\"multiple\" v-model=\"model.InventoryLocations\"><option value=\"{shop.Key}\">Shop</option></select>", form);
        Assert.Contains($"InventoryLocations\\\":[\\\"{shop.Key}\\\"]", form);
        form = System.Net.WebUtility.HtmlDecode(await server.Client.GetStringAsync(new ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance.TrialBalanceForm { FileID = business, Key = balance.Key }.ToUrl()));
        Assert.Contains("AccountingMethod\\\":\\\"CashBasis\\\"", form);
    }
}
