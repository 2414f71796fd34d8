/*
 * Drives the Settings pages over HTTP in a fresh business per test: it follows links from the
 * start page, creates, edits and deletes accounts and groups through the chart of accounts, and
 * saves a tax code. It then shows those records offered as options on an invoice form and posted
 * to the summary. Forms are reached through links taken from list pages, and saves post the record
 * as JSON.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.TaxCodes;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;
using Settings = ZaldaFen.HttpHandlers.Businesses.Business.Settings.Settings;

/// <summary>The Settings page, the chart of accounts and the tax codes as a user works them, in one business each.</summary>
[Collection(nameof(Server))]
public class SettingsTests(Server server)
{
    Task<string> NewBusiness() => server.NewBusiness();

    /// <summary>
    /// Takes the form's URL directly, so a link taken from a page can be posted to.
    /// </summary>
    Task<HttpResponseMessage> Save(string url, string json) =>
        server.Client.PostAsync(url, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));

    /// <summary>
    /// Strips the query string, so links match by route.
    /// </summary>
    static string Path(string url) => url.Split('?')[0];

    /// <summary>
    /// HTML-decodes each href so the URL can be requested as it is.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// The exact markup of one option in a select, used to check that a record is offered by key
    /// and name.
    /// </summary>
    static string Option(Guid key, string name) => $"<option value=\"{key}\">{name}</option>";

    [Fact]
    public async Task TheStartPageLinksSettingsWhichLinksTheChartOfAccountsTheTaxCodesAndTheOtherSettingsPages()
    {
        var business = await NewBusiness();
        var start = await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl());
        // Single: the start page has exactly one link to Settings.
        var settings = Links(start).Single(x => Path(x) == "/settings");
        var page = await server.Client.GetStringAsync(settings);
        var links = Links(page).Select(Path).ToArray();
        Assert.Contains("/chart-of-accounts", links);
        Assert.Contains("/tax-codes", links);
        Assert.Contains("/footers", links);
        // The records that documents and reports name: custom fields, divisions, market prices, capital subaccounts and reporting categories of each kind.
        Assert.Subset(links.ToHashSet(), new[] { "/custom-fields", "/divisions", "/investment-market-prices", "/sub-accounts", "/reporting-categories" }.ToHashSet());
        // Reporting categories lead on to the tax code reporting categories page.
        Assert.Contains("/tax-code-reporting-categories", Links(await server.Client.GetStringAsync(Links(page).Single(x => Path(x) == "/reporting-categories"))).Select(Path));
        Assert.Contains(">PDF settings, themes and extensions</a>", page);
        Assert.Contains(">Chart of accounts</a>", page);
        // Each link opens its page.
        Assert.Contains("New balance sheet account", await server.Client.GetStringAsync(Links(page).Single(x => Path(x) == "/chart-of-accounts")));
        // The item of the printed documents opens the pages below it.
        var documents = Regex.Match(page, "href=\"([^\"]*)\">PDF settings, themes and extensions<").Groups[1].Value;
        // The href captured by the regex is still HTML-encoded, so it is decoded before the
        // request.
        Assert.Contains("/themes", Links(await server.Client.GetStringAsync(WebUtility.HtmlDecode(documents))).Select(Path));
    }

    /// <summary>
    /// Every form is reached through the chart's own New links. Each save goes back to the chart,
    /// and each record then shows on the chart beside its group.
    /// </summary>
    [Fact]
    public async Task AccountsAndGroupsAreMadeEditedAndDeletedThroughTheChartOfAccounts()
    {
        var business = await NewBusiness();
        var chart = new ChartOfAccounts { FileID = business }.ToUrl();
        var buttons = Links(await server.Client.GetStringAsync(chart));
        // The single New link for that form among the chart's links.
        string New(string form) => buttons.Single(x => Path(x) == form);
        // A balance sheet group may sit in any of the three top groups.
        Assert.Contains(Option(ChartOfAccountGroups.Liabilities, "Liabilities"), await server.Client.GetStringAsync(New("/balance-sheet-group-form")));
        var saved = await Save(New("/balance-sheet-group-form"), $"{{\"Name\":\"Loans\",\"Group\":\"{ChartOfAccountGroups.Liabilities}\"}}");
        // Saving answers with a Location pointing back at the chart page.
        Assert.Equal(chart, saved.Headers.Location?.ToString());
        var loans = ApplicationData.Get(business).OfType<BalanceSheetGroup>().Single();
        // The new group Loans is now offered as a group for balance sheet accounts.
        Assert.Contains(Option(loans.Key, "Loans"), await server.Client.GetStringAsync(New("/balance-sheet-account-form")));
        await Save(New("/balance-sheet-account-form"), $"{{\"Name\":\"Bank loan\",\"Code\":\"2100\",\"Group\":\"{loans.Key}\"}}");
        // IsExpenseGroup is set on this group.
        await Save(New("/profit-and-loss-statement-group-form"), "{\"Name\":\"Overheads\",\"IsExpenseGroup\":true}");
        var overheads = ApplicationData.Get(business).OfType<ProfitAndLossStatementGroup>().Single();
        await Save(New("/profit-and-loss-statement-account-form"), $"{{\"Name\":\"Rent\",\"Group\":\"{overheads.Key}\"}}");

        // Attributes are stripped from the cells, so rows can be matched as plain <td>…</td> text.
        var page = Regex.Replace(await server.Client.GetStringAsync(chart), "<td[^>]*>", "<td>");
        Assert.Contains("<td>Loans</td><td>Liabilities</td>", page);
        // An account with a code is listed as "Code - Name".
        Assert.Contains("<td>2100 - Bank loan</td><td>Loans</td>", page);
        Assert.Contains("<td>Rent</td><td>Overheads</td>", page);

        // Each account and group the business made opens its form from its row.
        var rent = ApplicationData.Get(business).OfType<ProfitAndLossStatementAccount>().Single();
        // A Referrer is part of the edit URL, and that exact URL must be among the chart's links.
        var edit = new ProfitAndLossStatementAccountForm { FileID = business, Key = rent.Key, Referrer = chart }.ToUrl();
        Assert.Contains(edit, Links(page));
        await Save(edit, $"{{\"Name\":\"Office rent\",\"Group\":\"{overheads.Key}\"}}");
        Assert.Equal("Office rent", ApplicationData.Get(business).SingleOrDefault<ProfitAndLossStatementAccount>(rent.Key).Name);
        // Posting Delete instead of Json removes the record.
        await server.Client.PostAsync(edit, new FormUrlEncodedContent(new Dictionary<string, string> { ["Delete"] = "true" }));
        // The business holds no profit and loss account now, so Rent was its only one.
        Assert.Empty(ApplicationData.Get(business).OfType<ProfitAndLossStatementAccount>());
        Assert.DoesNotContain("Office rent", await server.Client.GetStringAsync(chart));
    }

    /// <summary>
    /// An account and a tax code saved through their forms appear as options on the invoice form.
    /// An invoice that uses them posts 200 + 15% = 30, giving 230 owed.
    /// </summary>
    [Fact]
    public async Task AnAccountAndATaxCodeMadeInTheirFormsAreOfferedByAnInvoiceAndUsedByItsPosting()
    {
        var business = await NewBusiness();
        var chart = new ChartOfAccounts { FileID = business }.ToUrl();
        // This profit and loss account is saved with no group.
        await Save(new ProfitAndLossStatementAccountForm { FileID = business, Referrer = chart }.ToUrl(), "{\"Name\":\"Consulting\"}");
        // The balance sheet account is placed straight under the top-level Liabilities group.
        await Save(new BalanceSheetAccountForm { FileID = business, Referrer = chart }.ToUrl(), $"{{\"Name\":\"GST owed\",\"Group\":\"{ChartOfAccountGroups.Liabilities}\"}}");
        var database = ApplicationData.Get(business);
        var consulting = database.OfType<ProfitAndLossStatementAccount>().Single();
        // The name filter is needed because the business may hold other balance sheet accounts.
        var owed = database.OfType<BalanceSheetAccount>().Single(x => x.Name == "GST owed");

        var taxCodes = new TaxCodes { FileID = business }.ToUrl();
        // The tax code form is reached from the tax code list's own link.
        var form = Links(await server.Client.GetStringAsync(taxCodes)).Single(x => Path(x) == "/tax-code-form");
        // The tax code form offers the new liability account as its account.
        Assert.Contains(Option(owed.Key, "GST owed"), await server.Client.GetStringAsync(form));
        // A single custom rate of 15 that posts to GST owed; the save returns to the list.
        var saved = await Save(form, $"{{\"Name\":\"GST 15%\",\"Type\":\"SingleRate\",\"TaxRate\":\"CustomRate\",\"Rate\":15,\"Account\":\"{owed.Key}\"}}");
        Assert.Equal(taxCodes, saved.Headers.Location?.ToString());
        var gst = ApplicationData.Get(business).OfType<TaxCode>().Single();
        // The list row shows the name, the rate and the account, in that order.
        Assert.Matches("<td[^>]*>GST 15%</td><td[^>]*>15</td><td[^>]*>GST owed</td>", await server.Client.GetStringAsync(taxCodes));

        var invoiceForm = await server.Client.GetStringAsync(new SalesInvoiceForm { FileID = business }.ToUrl());
        Assert.Contains(Option(consulting.Key, "Consulting"), invoiceForm);
        Assert.Contains(Option(gst.Key, "GST 15%"), invoiceForm);
        await Save(new CustomerForm { FileID = business }.ToUrl(), "{\"Name\":\"Acme Ltd\"}");
        var customer = ApplicationData.Get(business).OfType<Customer>().Single();
        await Save(new SalesInvoiceForm { FileID = business }.ToUrl(), $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"INV-1\",\"Lines\":["
            + $"{{\"Account\":\"{consulting.Key}\",\"LineDescription\":\"Advice\",\"SalesUnitPrice\":200,\"TaxCode\":\"{gst.Key}\"}}]}}");

        var summary = await server.Client.GetStringAsync(new BusinessSummaryView { FileID = business }.ToUrl());
        // Reads the linked balance in the cell just after the named cell.
        string Balance(string name) => Regex.Match(summary, $@">{Regex.Escape(name)}</td><td[^>]*><a href=""[^""]*"">([^<]*)</a>").Groups[1].Value;
        // The invoice line is 200 with 15% tax: receivable 230, Consulting income 200, and 30 on
        // GST owed.
        Assert.Equal(("230", "200", "30"), (Balance("Accounts receivable"), Balance("Consulting"), Balance("GST owed")));
    }
}
