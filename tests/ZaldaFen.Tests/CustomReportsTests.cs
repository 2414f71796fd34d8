using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>Custom reports and report optimizations as a user makes them, in a business holding an invoice, a receipt, a payment and a journal entry.</summary>
[Collection(nameof(Server))]
public class CustomReportsTests(Server server)
{
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    readonly ProfitAndLossStatementAccount rent = new() { Key = Guid.NewGuid(), Name = "Rent" };
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 10 };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Acme Ltd" };

    async Task Save(HttpFramework.HttpHandler form, string json) => Assert.True((int)(await server.Save(form, json)).StatusCode < 400);

    /// <summary>
    /// Sales of 100 and 10 of tax invoiced on 10 January and received on 20 January; rent of 40 and
    /// 4 of tax paid on 25 January; 15 moved from sales to rent by a journal entry on 5 February.
    /// </summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        ApplicationData.Process(business, [sales, rent, vat, bank, customer]);
        await Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"INV-1\",\"Lines\":[{{\"Account\":\"{sales.Key}\",\"Qty\":2,\"SalesUnitPrice\":50,\"TaxCode\":\"{vat.Key}\"}}]}}");
        var invoice = Assert.Single(ApplicationData.Get(business).OfType<SalesInvoice>());
        await Save(new ReceiptForm { FileID = business }, $"{{\"Date\":\"2026-01-20\",\"ReceivedIn\":\"{bank.Key}\",\"PaidBy\":\"Customer\",\"Customer\":\"{customer.Key}\",\"Lines\":[{{\"Account\":\"{AccountKeys.AccountsReceivable}\",\"Amount\":110,\"AccountsReceivableSalesInvoice\":\"{invoice.Key}\"}}]}}");
        await Save(new PaymentForm { FileID = business }, $"{{\"Date\":\"2026-01-25\",\"PaidFrom\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{rent.Key}\",\"Amount\":44,\"TaxCode\":\"{vat.Key}\"}}]}}");
        await Save(new JournalEntryForm { FileID = business }, $"{{\"Date\":\"2026-02-05\",\"Narration\":\"Reclass\",\"Lines\":[{{\"Account\":\"{rent.Key}\",\"Debit\":15}},{{\"Account\":\"{sales.Key}\",\"Credit\":15}}]}}");
        return business;
    }

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    static string Link(string page, string path) => Links(page).First(x => x.StartsWith(path + "?"));

    /// <summary>The figures of a report optimization's row, in its order.</summary>
    static string[] Figures(string page, string row) => Regex.Matches(Regex.Match(page, $@"class=""rowName""[^>]*>{Regex.Escape(row)}</div></td>(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value, @">(-?[\d,.]+)</a>|>(-?[\d,.]+)</span>")
        .Select(x => x.Groups[1].Success ? x.Groups[1].Value : x.Groups[2].Value).ToArray();

    [Fact]
    public async Task AReportOptimizationDefinedInSettingsShowsTheTaxOfItsReportsPeriod()
    {
        var business = await NewBusiness();
        var net = new TaxCodeReportingCategory { Key = Guid.NewGuid(), Name = "Taxable sales", TaxCodes = [vat.Key] };
        var tax = new TaxAmountReportingCategory { Key = Guid.NewGuid(), Name = "Tax", TaxCodes = [vat.Key] };
        ApplicationData.Process(business, [net, tax]);
        Guid Marker<T>() => TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(T));

        var list = Link(await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl()), "/report-optimizations");
        var form = Link(await server.Client.GetStringAsync(list), "/report-optimization-form");
        await Save(new ReportOptimizationForm { FileID = business }, $"{{\"Name\":\"VAT return\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\",\"Items2\":["
            + $"{{\"Name\":\"Sales\",\"Column1\":[\"{net.Key}\",\"{Marker<ReportOptimizationTaxSales>()}\",\"{Marker<ReverseSignReportingCategory>()}\"]}},"
            + $"{{\"Name\":\"Output tax\",\"Column1\":[\"{tax.Key}\",\"{Marker<ReportOptimizationTaxSales>()}\",\"{Marker<ReverseSignReportingCategory>()}\"]}},"
            + $"{{\"Name\":\"Input tax\",\"Column1\":[\"{tax.Key}\",\"{Marker<ReportOptimizationTaxPurchases>()}\"]}}]}}");
        var optimization = Assert.Single(ApplicationData.Get(business).OfType<ReportOptimization2>());
        // Its own view shows it over its own period, the year.
        var own = await server.Client.GetStringAsync(Link(await server.Client.GetStringAsync(list), "/report-optimization-view"));
        Assert.Equal("100 4", string.Join(" ", Figures(own, "Sales").Concat(Figures(own, "Input tax"))));

        var reports = Link(await server.Client.GetStringAsync(list), "/report-optimization-report-list");
        Assert.Contains("/report-optimization-report-form?", await server.Client.GetStringAsync(reports));
        await Save(new ReportOptimizationReportForm { FileID = business }, $"{{\"ReportOptimization\":\"{optimization.Key}\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Description\":\"January\"}}");
        var report = Assert.Single(ApplicationData.Get(business).OfType<ReportOptimizationReport>());
        var view = Link(await server.Client.GetStringAsync(reports), "/report-optimization-report-view");
        var page = await server.Client.GetStringAsync(view);
        Assert.Equal(["100"], Figures(page, "Sales"));
        Assert.Equal(["10"], Figures(page, "Output tax"));
        Assert.Equal(["4"], Figures(page, "Input tax"));

        // The figure opens its categories, and each category its ledger lines: the invoice's.
        var figures = await server.Client.GetStringAsync(Link(page, "/report-optimization-report-figures"));
        Assert.Contains("Taxable sales", figures);
        var lines = await server.Client.GetStringAsync(Link(figures, "/report-optimization-report-transactions"));
        Assert.Contains("INV-1", lines);

        // The edit form moves the period past the invoice: only the payment's tax is left.
        await Save(new ReportOptimizationReportForm { FileID = business, Key = report.Key }, $"{{\"ReportOptimization\":\"{optimization.Key}\",\"FromDate\":\"2026-01-21\",\"ToDate\":\"2026-01-31\"}}");
        page = await server.Client.GetStringAsync(view);
        Assert.Equal(["0"], Figures(page, "Sales"));
        Assert.Equal(["4"], Figures(page, "Input tax"));
    }
}
