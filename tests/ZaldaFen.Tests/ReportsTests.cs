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
    }
}
