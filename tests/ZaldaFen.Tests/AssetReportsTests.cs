/*
 * Drives the asset, investment and inventory reports end to end through the shared test Server.
 * Each test creates its own business with a bank account and enters data by posting JSON to the
 * forms a user fills in: Pay and Receive for bank lines, Save for any form. Report then walks from
 * the Reports tab to the report's list, its New Report form and the saved report's view, and
 * returns the view's HTML. Row reads one table row of that HTML as displayed text, so the
 * assertions compare rendered strings such as "1,000.00", "(800.00)" and "-". Shares and Widgets
 * set up the investment and inventory data that several tests share.
 */
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.DepreciationEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.FixedAssets;
using ZaldaFen.HttpHandlers.Businesses.Business.IntangibleAssets;
using ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations;
using ZaldaFen.HttpHandlers.Businesses.Business.Investments;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.AmortizationCalculationWorksheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.DepreciationCalculationWorksheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.FixedAssetSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.IntangibleAssetSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentRevaluationWorksheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.RealizedInvestmentGainsSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.UnrealizedInvestmentGainsSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryABCAnalysis;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryPriceList;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryProfitMargin;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantityByLocation;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryQuantitySummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryValueSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.InvestmentMarketPrices;

/// <summary>The asset, investment and inventory reports as a user makes them from the Reports tab, in one business each.</summary>
[Collection(nameof(Server))]
public class AssetReportsTests(Server server)
{
    /// <summary>
    /// A fresh business from the server, with one bank account stored directly for payments and
    /// receipts to use.
    /// </summary>
    async Task<(string Business, BankOrCashAccount Bank)> NewBusiness()
    {
        var business = await server.NewBusiness();
        var bank = new BankOrCashAccount { Key = Guid.NewGuid(), Name = "Bank" };
        ApplicationData.Process(business, bank);
        return (business, bank);
    }

    /// <summary>
    /// Any status below 400 counts as saved, so a redirect after saving passes.
    /// </summary>
    async Task Save(Form form, string json) => Assert.True((int)(await server.Save(form, json)).StatusCode < 400);

    /// <summary>
    /// Asserts there is exactly one record of type T, so it is called just after the first such
    /// record is saved.
    /// </summary>
    static T Single<T>(string business) => Assert.Single(ApplicationData.Get(business).OfType<T>());

    /// <summary>
    /// The page's address without its query, so links match whatever their parameters.
    /// </summary>
    static string PathOf(HttpFramework.HttpHandler page) => page.ToUrl().Split('?')[0];

    /// <summary>
    /// Makes a report as a user does: the Reports tab links its list, the list's New Report button
    /// opens its form, and the saved report is viewed; gives the view.
    /// </summary>
    async Task<string> Report<T>(string business, string name, Form form, string json, Func<Guid, BaseView> view) where T : TwoAccountsWebdotNet.Model.Object
    {
        // The list page type comes from the report's name, which can be a dotted path such as
        // "Investments.InvestmentSummary".
        var list = (BusinessTemplate)Activator.CreateInstance(Reports.GetList(name))!;
        list.FileID = business;
        // Each link is matched as its path followed by "?": the Reports tab must link the list,
        // the list its New Report form, and later the saved report.
        Assert.Contains(PathOf(list) + "?", await server.Client.GetStringAsync(new Reports { FileID = business }.ToUrl()));
        form.FileID = business;
        Assert.Contains(PathOf(form) + "?", await server.Client.GetStringAsync(list.ToUrl()));
        await Save(form, json);
        // The view is built from the one saved report of type T, so Report runs once per report
        // type in a business.
        var page = view(Single<T>(business).Key);
        page.FileID = business;
        Assert.Contains(PathOf(page) + "?", await server.Client.GetStringAsync(list.ToUrl()));
        return await server.Client.GetStringAsync(page.ToUrl());
    }

    /// <summary>The figures of the report's row of that name, as shown.</summary>
    static string[] Row(string page, string name) =>
        Regex.Matches(Regex.Match(page, $@"<tr>\s*<td[^>]*>{Regex.Escape(name)}</td>(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value, @"<td[^>]*>(?:<a[^>]*>)?([^<]*)")
            .Skip(1).Select(x => x.Groups[1].Value.Trim()).ToArray();

    /// <summary>
    /// Enters a one-line payment from the bank; line is extra JSON for that line and must begin
    /// with a comma.
    /// </summary>
    Task Pay(string business, BankOrCashAccount bank, string date, Guid account, decimal amount, string line) =>
        Save(new PaymentForm { FileID = business }, $"{{\"Date\":\"{date}\",\"PaidFrom\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{account}\",\"Amount\":{amount}{line}}}]}}");

    /// <summary>
    /// Enters a one-line receipt into the bank, with line used as in Pay.
    /// </summary>
    Task Receive(string business, BankOrCashAccount bank, string date, Guid account, decimal amount, string line) =>
        Save(new ReceiptForm { FileID = business }, $"{{\"Date\":\"{date}\",\"ReceivedIn\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{account}\",\"Amount\":{amount}{line}}}]}}");

    [Fact]
    public async Task FixedAssetSummaryShowsCostAndDepreciationMovementsUpToTheDisposal()
    {
        var (business, bank) = await NewBusiness();
        await Save(new FixedAssetForm { FileID = business }, "{\"Name\":\"Van\"}");
        var van = Single<FixedAsset>(business);
        // The van is bought for 1,000 in the period, 300 is depreciated in June, and it is sold
        // for 800 and disposed of on 1 July.
        await Pay(business, bank, "2026-01-05", AccountKeys.FixedAssets, 1000, $",\"FixedAsset\":\"{van.Key}\"");
        await Save(new DepreciationEntryForm { FileID = business }, $"{{\"Date\":\"2026-06-30\",\"Lines\":[{{\"FixedAsset\":\"{van.Key}\",\"Amount\":300}}]}}");
        await Receive(business, bank, "2026-07-01", AccountKeys.FixedAssets, 800, $",\"FixedAsset\":\"{van.Key}\"");
        await Save(new FixedAssetForm { FileID = business, Key = van.Key }, "{\"Name\":\"Van\",\"DisposedFixedAsset\":true,\"DisposalDate\":\"2026-07-01\"}");

        var page = await Report<FixedAssetSummary>(business, "FixedAssetSummary", new FixedAssetSummaryForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}", key => new FixedAssetSummaryView { Key = key });

        // At cost opens at nothing and takes in 1,000; the 800 from the sale and the 200 left at
        // the disposal take it back to nothing.
        Assert.Equal(["-", "1,000.00", "(800.00)", "", "(200.00)", "-"], Row(page, "At cost"));
        // The 300 charged is cleared at the disposal, so accumulated depreciation also closes at
        // nothing.
        Assert.Equal(["-", "", "", "(300.00)", "300.00", "-"], Row(page, "Accumulated depreciation"));
    }

    [Fact]
    public async Task IntangibleAssetSummaryShowsCostAmortizationAndBookValue()
    {
        var (business, bank) = await NewBusiness();
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Patent\"}");
        var patent = Single<IntangibleAsset>(business);
        // The 500 paid in 2025 opens the cost; the 100 paid in 2026 and the 120 of amortization
        // fall within the period.
        await Pay(business, bank, "2025-06-01", AccountKeys.IntangibleAssets, 500, $",\"IntangibleAsset\":\"{patent.Key}\"");
        await Pay(business, bank, "2026-01-05", AccountKeys.IntangibleAssets, 100, $",\"IntangibleAsset\":\"{patent.Key}\"");
        await Save(new AmortizationEntryForm { FileID = business }, $"{{\"Date\":\"2026-12-31\",\"Lines\":[{{\"IntangibleAsset\":\"{patent.Key}\",\"Amount\":120}}]}}");

        var page = await Report<IntangibleAssetSummary>(business, "IntangibleAssetSummary", new IntangibleAssetSummaryForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}", key => new IntangibleAssetSummaryView { Key = key });

        // Opening 500, additions 100, closing 600.
        Assert.Equal(["500.00", "100.00", "-", "", "-", "600.00"], Row(page, "At cost"));
        // Only the 120 charged in the period, closing at (120.00).
        Assert.Equal(["-", "", "", "(120.00)", "-", "(120.00)"], Row(page, "Accumulated amortization"));
    }

    // Straight line on a 360-day year: (10,000 - 1,000 salvage) / 5 years is 1,800 for 2026, of
    // which 1,500 is entered; the worksheet's button opens a depreciation entry of the 300 left.
    [Fact]
    public async Task DepreciationCalculationWorksheetGivesTheDifferenceAndEntersIt()
    {
        var (business, bank) = await NewBusiness();
        await Save(new FixedAssetForm { FileID = business }, "{\"Name\":\"Machine\",\"DepreciationMethod\":\"StraightLine\",\"UsefulLifeYears\":5,\"SalvageValue\":1000}");
        var machine = Single<FixedAsset>(business);
        await Pay(business, bank, "2026-01-01", AccountKeys.FixedAssets, 10000, $",\"FixedAsset\":\"{machine.Key}\"");
        await Save(new DepreciationEntryForm { FileID = business }, $"{{\"Date\":\"2026-06-30\",\"Lines\":[{{\"FixedAsset\":\"{machine.Key}\",\"Amount\":1500}}]}}");

        var page = await Report<DepreciationCalculationWorksheet>(business, "DepreciationCalculationWorksheet", new DepreciationCalculationWorksheetForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}", key => new DepreciationCalculationWorksheetView { Key = key });
        // The row gives the method, then what is due, what is entered and the difference.
        Assert.Equal(["StraightLine", "1,800.00", "1,500.00", "300.00"], Row(page, "Machine"));
        // The entered figure links to the machine's depreciation entries in the period, which list
        // the 1,500 as -1,500.
        var entries = new DepreciationCalculationWorksheetDepreciationEntries { FileID = business, FixedAsset = machine.Key, FromDate = new(2026, 1, 1), ToDate = new(2026, 12, 31) };
        Assert.Contains(PathOf(entries) + "?", page);
        Assert.Contains(">-1,500<", await server.Client.GetStringAsync(entries.ToUrl()));

        // Takes the action and the hidden Form value of the page's first form, the button that
        // opens a new entry.
        var button = Regex.Match(page, @"<form[^>]*action=""([^""]*)""[^>]*><input type=""hidden"" name=""Form"" value=""([^""]*)""").Groups;
        // The action is HTML-decoded because it is read from an attribute; the response's Location
        // header is the form the post leads to.
        var opened = await server.Client.PostAsync(System.Net.WebUtility.HtmlDecode(button[1].Value), new FormUrlEncodedContent(new Dictionary<string, string> { ["Form"] = button[2].Value }));
        var form = await server.Client.GetStringAsync(opened.Headers.Location);
        // The form's data sits in the page as escaped JSON, hence the backslashes, and is
        // prefilled with the 300 for the machine.
        Assert.Contains($"\\\"FixedAsset\\\":\\\"{machine.Key}\\\",\\\"Amount\\\":300.0", form);
    }

    // Over the first half of 2026 the lathe, bought in 2022, is in the last of its 5 years: the
    // straight line on its 1,080 left is 540 for the half year (more than 216 declining). The
    // machine, disposed of on 31 March, depreciates 9,000 / 5 years for a quarter: 450.
    [Fact]
    public async Task DepreciationCalculationWorksheetProratesAPartYearAndStopsAtTheDisposal()
    {
        var (business, bank) = await NewBusiness();
        await Save(new FixedAssetForm { FileID = business }, "{\"Name\":\"Lathe\",\"DepreciationMethod\":\"DoubleDeclining\",\"UsefulLifeYears\":5}");
        // Single still works here because the lathe is the only asset so far.
        await Pay(business, bank, "2022-01-01", AccountKeys.FixedAssets, 10000, $",\"FixedAsset\":\"{Single<FixedAsset>(business).Key}\"");
        // Left without its closing brace so the disposal fields can be appended at the later save.
        var machine = "{\"Name\":\"Machine\",\"DepreciationMethod\":\"StraightLine\",\"UsefulLifeYears\":5,\"SalvageValue\":1000";
        await Save(new FixedAssetForm { FileID = business }, machine + "}");
        // Two assets now exist, so the machine is picked by name.
        var key = ApplicationData.Get(business).OfType<FixedAsset>().Single(x => x.Name == "Machine").Key;
        await Pay(business, bank, "2026-01-01", AccountKeys.FixedAssets, 10000, $",\"FixedAsset\":\"{key}\"");
        await Save(new FixedAssetForm { FileID = business, Key = key }, machine + ",\"DisposedFixedAsset\":true,\"DisposalDate\":\"2026-03-31\"}");

        var page = await Report<DepreciationCalculationWorksheet>(business, "DepreciationCalculationWorksheet", new DepreciationCalculationWorksheetForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-06-30\"}", key => new DepreciationCalculationWorksheetView { Key = key });
        // No depreciation is entered, so entered shows "-" and all 540 is the difference.
        Assert.Equal(["DoubleDeclining", "540.00", "-", "540.00"], Row(page, "Lathe"));
        Assert.Equal(["StraightLine", "450.00", "-", "450.00"], Row(page, "Machine"));
    }

    // Sold for 500 in 2026 and disposed of: the sale and the disposal's own lines take cost and
    // amortization to nothing, each counted once.
    [Fact]
    public async Task IntangibleAssetSummaryClosesADisposedAssetAtNothing()
    {
        var (business, bank) = await NewBusiness();
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Patent\"}");
        var patent = Single<IntangibleAsset>(business);
        await Pay(business, bank, "2025-06-01", AccountKeys.IntangibleAssets, 600, $",\"IntangibleAsset\":\"{patent.Key}\"");
        await Save(new AmortizationEntryForm { FileID = business }, $"{{\"Date\":\"2025-12-31\",\"Lines\":[{{\"IntangibleAsset\":\"{patent.Key}\",\"Amount\":120}}]}}");
        // The 500 received in March sells the patent, which is disposed of the same day.
        await Receive(business, bank, "2026-03-01", AccountKeys.IntangibleAssets, 500, $",\"IntangibleAsset\":\"{patent.Key}\"");
        await Save(new IntangibleAssetForm { FileID = business, Key = patent.Key }, "{\"Name\":\"Patent\",\"DisposedIntangibleAsset\":true,\"DisposalDate\":\"2026-03-01\"}");

        var page = await Report<IntangibleAssetSummary>(business, "IntangibleAssetSummary", new IntangibleAssetSummaryForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}", key => new IntangibleAssetSummaryView { Key = key });

        // Opening 600, the 500 sale, then the 100 left cleared at the disposal, closing at
        // nothing.
        Assert.Equal(["600.00", "-", "(500.00)", "", "(100.00)", "-"], Row(page, "At cost"));
        // The 120 charged in 2025 opens the balance and is cleared at the disposal.
        Assert.Equal(["(120.00)", "", "", "-", "120.00", "-"], Row(page, "Accumulated amortization"));
    }

    // 3,650 over a year is 10 a day: 310 for January, of which 100 is entered; the worksheet's
    // button opens an amortization entry of the 210 still due.
    [Fact]
    public async Task AmortizationCalculationWorksheetGivesWhatIsDueAndEntersIt()
    {
        var (business, bank) = await NewBusiness();
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Licence\",\"UsefulLifeYears\":1}");
        var licence = Single<IntangibleAsset>(business);
        await Pay(business, bank, "2026-01-01", AccountKeys.IntangibleAssets, 3650, $",\"IntangibleAsset\":\"{licence.Key}\"");
        await Save(new AmortizationEntryForm { FileID = business }, $"{{\"Date\":\"2026-01-15\",\"Lines\":[{{\"IntangibleAsset\":\"{licence.Key}\",\"Amount\":100}}]}}");

        var page = await Report<AmortizationCalculationWorksheet>(business, "AmortizationCalculationWorksheet", new AmortizationCalculationWorksheetForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"}", key => new AmortizationCalculationWorksheetView { Key = key });
        // A useful life of 1 year, 310 due, 100 entered, 210 left.
        Assert.Equal(["1", "310.00", "100.00", "210.00"], Row(page, "Licence"));

        var worksheet = Single<AmortizationCalculationWorksheet>(business);
        // A new amortization entry with the worksheet as its source, which the page must link.
        var entry = new AmortizationEntryForm { FileID = business, Source = worksheet.Key };
        Assert.Contains(PathOf(entry) + "?", page);
        var form = await server.Client.GetStringAsync(entry.ToUrl());
        Assert.Contains("\\\"Amount\\\":210.0", form);
        // The entry is prefilled with the 210 and dated at the period's end.
        Assert.Contains("\\\"Date\\\":\\\"2026-01-31\\\"", form);
    }

    // An asset with no useful life is due nothing (what was entered shows as too much); one
    // disposed of before the period is left out.
    [Fact]
    public async Task AmortizationCalculationWorksheetSkipsAssetsWithNoLifeOrDisposedOfBefore()
    {
        var (business, bank) = await NewBusiness();
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Goodwill\"}");
        // The old licence was disposed of the day before the period starts.
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Old licence\",\"UsefulLifeYears\":1,\"DisposedIntangibleAsset\":true,\"DisposalDate\":\"2025-12-31\"}");
        // Both assets are bought for 1,000 in 2025, so only their life and disposal set them
        // apart.
        foreach (var asset in ApplicationData.Get(business).OfType<IntangibleAsset>())
            await Pay(business, bank, "2025-01-01", AccountKeys.IntangibleAssets, 1000, $",\"IntangibleAsset\":\"{asset.Key}\"");
        var goodwill = ApplicationData.Get(business).OfType<IntangibleAsset>().Single(x => x.Name == "Goodwill");
        await Save(new AmortizationEntryForm { FileID = business }, $"{{\"Date\":\"2026-01-15\",\"Lines\":[{{\"IntangibleAsset\":\"{goodwill.Key}\",\"Amount\":100}}]}}");

        var page = await Report<AmortizationCalculationWorksheet>(business, "AmortizationCalculationWorksheet", new AmortizationCalculationWorksheetForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"}", key => new AmortizationCalculationWorksheetView { Key = key });
        // No life shown and nothing due, so the 100 entered shows as -100.00 still to enter.
        Assert.Equal(["", "-", "100.00", "-100.00"], Row(page, "Goodwill"));
        // The disposed licence has no row at all.
        Assert.Empty(Row(page, "Old licence"));
        // With nothing due, the entry opened from the worksheet is prefilled with no amount.
        Assert.DoesNotContain("\\\"Amount\\\"", await server.Client.GetStringAsync(new AmortizationEntryForm { FileID = business, Source = Single<AmortizationCalculationWorksheet>(business).Key }.ToUrl()));
    }

    /// <summary>10 shares bought for 1,000, 4 sold for 700 (a gain of 300 on their cost of 400), a market price of 150 at the end of the year.</summary>
    async Task<(string Business, Investment Shares)> Shares()
    {
        var (business, bank) = await NewBusiness();
        await Save(new InvestmentForm { FileID = business }, "{\"Name\":\"Shares\"}");
        var shares = Single<Investment>(business);
        // The payment and receipt lines carry the investment and its quantity.
        await Pay(business, bank, "2026-01-05", AccountKeys.Investments, 1000, $",\"Investment\":\"{shares.Key}\",\"Qty\":10");
        await Receive(business, bank, "2026-03-05", AccountKeys.Investments, 700, $",\"Investment\":\"{shares.Key}\",\"Qty\":4");
        await Save(new InvestmentMarketPriceForm { FileID = business }, $"{{\"Date\":\"2026-12-31\",\"Investment\":\"{shares.Key}\",\"MarketPrice\":150}}");
        return (business, shares);
    }

    [Fact]
    public async Task InvestmentRevaluationWorksheetOffersTheRevaluationToMarketValue()
    {
        var (business, _) = await Shares();
        var page = await Report<InvestmentRevaluationWorksheet>(business, "Investments.InvestmentRevaluationWorksheet", new InvestmentRevaluationWorksheetForm(), "{\"Date\":\"2026-12-31\"}", key => new InvestmentRevaluationWorksheetView { Key = key });
        // The 6 still held cost 600; at 6 × 150 = 900 their revaluation is 300.
        Assert.Equal(["600.00", "6", "150.00", "900.00", "300.00"], Row(page, "Shares"));
        Assert.Contains(PathOf(new InvestmentRevaluationForm()), page);
    }

    [Fact]
    public async Task InvestmentSummaryShowsWhatIsHeldAtCostAndAtMarketValue()
    {
        var (business, _) = await Shares();
        var page = await Report<InvestmentSummary>(business, "Investments.InvestmentSummary", new InvestmentSummaryForm(), "{\"Date\":\"2026-12-31\"}", key => new InvestmentSummaryView { Key = key });
        // Average cost 1,000 / 10 = 100, so the 6 held cost 600 against 900 at market.
        Assert.Equal(["6", "100.00", "600.00", "150.00", "900.00", "300.00"], Row(page, "Shares"));
    }

    // June's price of 120 is entered before December's 150: both reports value the 10 shares at the latest.
    [Fact]
    public async Task InvestmentReportsTakeTheLatestPrice()
    {
        var (business, bank) = await NewBusiness();
        await Save(new InvestmentForm { FileID = business }, "{\"Name\":\"Shares\"}");
        var shares = Single<Investment>(business);
        await Pay(business, bank, "2026-01-05", AccountKeys.Investments, 1000, $",\"Investment\":\"{shares.Key}\",\"Qty\":10");
        foreach (var (date, price) in new[] { ("2026-06-30", 120), ("2026-12-31", 150) })
            await Save(new InvestmentMarketPriceForm { FileID = business }, $"{{\"Date\":\"{date}\",\"Investment\":\"{shares.Key}\",\"MarketPrice\":{price}}}");
        var summary = await Report<InvestmentSummary>(business, "Investments.InvestmentSummary", new InvestmentSummaryForm(), "{\"Date\":\"2026-12-31\"}", key => new InvestmentSummaryView { Key = key });
        var worksheet = await Report<InvestmentRevaluationWorksheet>(business, "Investments.InvestmentRevaluationWorksheet", new InvestmentRevaluationWorksheetForm(), "{\"Date\":\"2026-12-31\"}", key => new InvestmentRevaluationWorksheetView { Key = key });
        // 10 × 150 = 1,500 against 1,000 of cost gives 500, not the 1,200 that June's price would
        // give.
        Assert.Equal(["10", "100.00", "1,000.00", "150.00", "1,500.00", "500.00"], Row(summary, "Shares"));
        Assert.Equal(["1,000.00", "10", "150.00", "1,500.00", "500.00"], Row(worksheet, "Shares"));
    }

    [Fact]
    public async Task RealizedInvestmentGainsSummaryShowsTheGainOnWhatWasSold()
    {
        var (business, _) = await Shares();
        var page = await Report<RealizedInvestmentGainsSummary>(business, "Investments.RealizedInvestmentGainsSummary", new RealizedInvestmentGainsSummaryForm(), "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}", key => new RealizedInvestmentGainsSummaryView { Key = key });
        // 4 sold at an average cost of 100: 400 against 700 received, a gain of 300.
        Assert.Equal(["4", "100.00", "400.00", "700.00", "300.00"], Row(page, "Shares"));
    }

    [Fact]
    public async Task UnrealizedInvestmentGainsSummarySplitsRevaluationsBeforeAndInThePeriod()
    {
        var (business, shares) = await Shares();
        await Save(new InvestmentRevaluationForm { FileID = business }, $"{{\"Date\":\"2026-06-30\",\"Lines\":[{{\"Investment\":\"{shares.Key}\",\"UnrealizedGains\":120}}]}}");
        await Save(new InvestmentRevaluationForm { FileID = business }, $"{{\"Date\":\"2026-12-31\",\"Lines\":[{{\"Investment\":\"{shares.Key}\",\"UnrealizedGains\":180}}]}}");
        // The period starts on 1 July, so June's 120 counts as before it and December's 180 as
        // within it.
        var page = await Report<UnrealizedInvestmentGainsSummary>(business, "Investments.UnrealizedInvestmentGainsSummary", new UnrealizedInvestmentGainsSummaryForm(), "{\"FromDate\":\"2026-07-01\",\"ToDate\":\"2026-12-31\"}", key => new UnrealizedInvestmentGainsSummaryView { Key = key });
        // 900 at market less 600 of cost is 300, the 120 before plus the 180 in the period.
        Assert.Equal(["6", "150.00", "900.00", "100.00", "600.00", "120.00", "180.00", "300.00"], Row(page, "Shares"));
    }

    // Revaluations of +120 and -20 are 100 of unrealized gains, which with the 300 realized make the
    // year's net profit, what the retained earnings grew by.
    [Fact]
    public async Task TheProfitAndLossShowsTheRevaluationsTheRetainedEarningsHold()
    {
        var (business, shares) = await Shares();
        foreach (var (date, gains) in new[] { ("2026-06-30", 120), ("2026-12-31", -20) })
            await Save(new InvestmentRevaluationForm { FileID = business }, $"{{\"Date\":\"{date}\",\"Lines\":[{{\"Investment\":\"{shares.Key}\",\"UnrealizedGains\":{gains}}}]}}");
        var profitAndLoss = await Report<ProfitAndLossStatement>(business, "ProfitAndLossStatement", new ProfitAndLossStatementForm(), "{\"Periods\":[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"}]}", key => new ProfitAndLossStatementView { Key = key });
        var balanceSheet = await Report<BalanceSheet>(business, "BalanceSheet", new BalanceSheetForm(), "{\"Periods\":[{\"Date\":\"2026-12-31\"}]}", key => new BalanceSheetView { Key = key });
        Assert.Equal(["100.00"], Row(profitAndLoss, "Unrealized Investment Gains (Losses)"));
        Assert.Equal(["400.00"], Row(profitAndLoss, "Net profit (loss)"));
        Assert.Equal(["400.00"], Row(balanceSheet, "Retained Earnings"));
    }

    /// <summary>Widgets: 10 bought for 100 on 1 March (3 more for 36 in February), 4 sold for 200 on 5 March.</summary>
    async Task<string> Widgets()
    {
        var (business, _) = await NewBusiness();
        var widget = new InventoryItem { Key = Guid.NewGuid(), Name = "Widget" };
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Carla" };
        var supplier = new Supplier { Key = Guid.NewGuid(), Name = "Sam" };
        // Item, customer and supplier are stored directly; the invoices go through their forms.
        ApplicationData.Process(business, [widget, customer, supplier]);
        // February's 3 at 12 is 36, bought before the March period.
        await Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-02-10\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":3,\"PurchaseUnitPrice\":12}}]}}");
        await Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{supplier.Key}\",\"IssueDate\":\"2026-03-01\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":10,\"PurchaseUnitPrice\":10}}]}}");
        // 4 sold at 50 in March.
        await Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-03-05\",\"Lines\":[{{\"Item\":\"{widget.Key}\",\"Qty\":4,\"SalesUnitPrice\":50}}]}}");
        return business;
    }

    /// <summary>
    /// The March period that the inventory reports share.
    /// </summary>
    const string March = "{\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-31\"}";

    // The 4 sold cost 4 x 136 / 13 = 41.85 at average cost: a profit of 158.15, 79.08%.
    [Fact]
    public async Task InventoryProfitMarginShowsSalesCostProfitAndMarginOfEachItem()
    {
        var business = await Widgets();
        var page = await Report<InventoryProfitMargin>(business, "InventoryProfitMargin", new InventoryProfitMarginForm(), March, key => new InventoryProfitMarginView { Key = key });
        // Cost is shown negative, and the margin is profit over sales: 158.15 / 200.
        Assert.Equal(["200.00", "-41.85", "158.15", "79.08%"], Row(page, "Widget"));
    }

    [Fact]
    public async Task InventoryQuantitySummaryShowsOpeningMovementsAndClosingQuantities()
    {
        var business = await Widgets();
        var page = await Report<InventoryQuantityMovement>(business, "InventoryQuantitySummary", new InventoryQuantitySummaryForm(), March, key => new InventoryQuantitySummaryView { Key = key });
        // Opening 3, 10 in, 4 out, closing 9.
        Assert.Equal(["3", "10", "-4", "9"], Row(page, "Widget"));
        // The link to the item's sales in March, which the report must show.
        var sales = new InventoryQuantitySummaryTransactions { FileID = business, InventoryItem = Single<InventoryItem>(business).Key, From = new(2026, 3, 1), To = new(2026, 3, 31), Sales = true };
        Assert.Contains(PathOf(sales) + "?", page);
        var lines = await server.Client.GetStringAsync(sales.ToUrl());
        // The sales lines list the sale of 4 but not the purchase of 10.
        Assert.Contains(">-4<", lines);
        Assert.DoesNotContain(">10<", lines);
    }

    // A transfer of 5 to the shop moves nothing in or out of the business.
    [Fact]
    public async Task InventoryValueSummaryShowsQuantitiesAndValuesAtAverageCost()
    {
        var business = await Widgets();
        var shop = new InventoryLocation { Key = Guid.NewGuid(), Name = "Shop" };
        ApplicationData.Process(business, shop);
        await Save(new InventoryTransferForm { FileID = business }, $"{{\"Date\":\"2026-03-10\",\"ToInventoryLocation\":\"{shop.Key}\",\"Lines\":[{{\"Item\":\"{Single<InventoryItem>(business).Key}\",\"Qty\":5}}]}}");
        var page = await Report<InventoryValueSummary>(business, "InventoryValueSummary", new InventoryValueSummaryForm(), March, key => new InventoryValueSummaryView { Key = key });
        // 3 worth 36 and 10 worth 100 in, 4 out at 41.85, and 9 left worth 136 - 41.85 = 94.15.
        Assert.Equal(["3", "36.00", "10", "100.00", "4", "41.85", "9", "94.15"], Row(page, "Widget"));
    }

    // Widgets cost 58.15 of the 68.15 that came in in March (85.33%), gadgets 10: with class A up
    // to 90%, widgets are A and gadgets, which take the share to 100%, C.
    [Fact]
    public async Task InventoryABCAnalysisClassesItemsByTheirShareOfCost()
    {
        var business = await Widgets();
        var gadget = new InventoryItem { Key = Guid.NewGuid(), Name = "Gadget" };
        ApplicationData.Process(business, gadget);
        // 2 gadgets at 5 bought in March.
        await Save(new PurchaseInvoiceForm { FileID = business }, $"{{\"Supplier\":\"{Single<Supplier>(business).Key}\",\"IssueDate\":\"2026-03-02\",\"Lines\":[{{\"Item\":\"{gadget.Key}\",\"Qty\":2,\"PurchaseUnitPrice\":5}}]}}");
        var page = await Report<InventoryABCAnalysis>(business, "InventoryABCAnalysis", new InventoryABCAnalysisForm(), "{\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-31\",\"ClassAPercentage\":90,\"ClassBPercentage\":5}", key => new InventoryABCAnalysisView { Key = key });
        // Class, net quantity 10 - 4 = 6, unit cost 58.15 / 6 unrounded, cost, share, and the
        // running share.
        Assert.Equal(["A", "6.00", "9.691666666666666666666666667", "58.15", "85.33", "85.33%"], Row(page, "Widget"));
        // 10 / 68.15 is 14.67%, and the running share reaches 100%.
        Assert.Equal(["C", "2.00", "5.00", "10.00", "14.67", "100%"], Row(page, "Gadget"));
    }

    // Items with no sales price are left off; the list's New Sales Quote opens a quote of its items at their prices.
    [Fact]
    public async Task InventoryPriceListListsSalesPricesAndMakesASalesQuote()
    {
        var (business, _) = await NewBusiness();
        var widget = new InventoryItem { Key = Guid.NewGuid(), Name = "Widget", DefaultSalesUnitPrice = 50 };
        // The gadget has no default sales price.
        ApplicationData.Process(business, [widget, new InventoryItem { Key = Guid.NewGuid(), Name = "Gadget" }]);
        var page = await Report<InventoryPriceList>(business, "InventoryPriceList", new InventoryPriceListForm(), "{\"Name\":\"Retail\"}", key => new InventoryPriceListView { Key = key });
        Assert.Equal(["50.00"], Row(page, "Widget"));
        Assert.Empty(Row(page, "Gadget"));
        // A new sales quote with the saved price list as its source.
        var quote = new SalesQuoteForm { FileID = business, Source = Single<InventoryPriceList>(business).Key };
        // The quote's link appears HTML-encoded in the page.
        Assert.Contains(System.Net.WebUtility.HtmlEncode(quote.ToUrl()), page);
        // The quote is prefilled with the widget.
        Assert.Contains($"\\\"Item\\\":\\\"{widget.Key}\\\"", await server.Client.GetStringAsync(quote.ToUrl()));
    }

    // 5 of the 9 widgets held move to the shop: 4 are left where purchases put them (no location).
    [Fact]
    public async Task InventoryQuantityByLocationShowsEachItemsQuantityAtEachLocation()
    {
        var business = await Widgets();
        var shop = new InventoryLocation { Key = Guid.NewGuid(), Name = "Shop" };
        ApplicationData.Process(business, shop);
        await Save(new InventoryTransferForm { FileID = business }, $"{{\"Date\":\"2026-03-10\",\"ToInventoryLocation\":\"{shop.Key}\",\"Lines\":[{{\"Item\":\"{Single<InventoryItem>(business).Key}\",\"Qty\":5}}]}}");
        var page = await Report<InventoryQuantityByLocation>(business, "InventoryQuantityByLocation", new InventoryQuantityByLocationForm(), "{\"Date\":\"2026-03-31\"}", key => new InventoryQuantityByLocationView { Key = key });
        // 4 with no location, 5 at the shop, 9 in all.
        Assert.Equal(["4", "5", "9"], Row(page, "Widget"));
        Assert.Contains(">Shop<", page);
    }

    // Filtered on a custom field, the list keeps only the items whose field holds the filter.
    [Fact]
    public async Task InventoryPriceListFilteredByACustomFieldKeepsTheItemsThatMatch()
    {
        var (business, _) = await NewBusiness();
        var colour = Guid.NewGuid();
        // Two items hold the custom field with different values; the pencil has none.
        ApplicationData.Process(business, [
            new InventoryItem { Key = Guid.NewGuid(), Name = "Red pen", DefaultSalesUnitPrice = 2, CustomFields = new() { [colour] = "Red" } },
            new InventoryItem { Key = Guid.NewGuid(), Name = "Blue pen", DefaultSalesUnitPrice = 3, CustomFields = new() { [colour] = "Blue" } },
            new InventoryItem { Key = Guid.NewGuid(), Name = "Pencil", DefaultSalesUnitPrice = 1 }]);
        var page = await Report<InventoryPriceList>(business, "InventoryPriceList", new InventoryPriceListForm(), $"{{\"Name\":\"Reds\",\"FilterByCustomField\":true,\"CustomField\":\"{colour}\",\"Filter\":\"Red\"}}", key => new InventoryPriceListView { Key = key });
        Assert.Equal(["2.00"], Row(page, "Red pen"));
        Assert.Empty(Row(page, "Blue pen"));
        Assert.Empty(Row(page, "Pencil"));
    }

    // Chosen locations are the only columns: no column for goods with no location, and no total.
    [Fact]
    public async Task InventoryQuantityByLocationWithChosenLocationsShowsOnlyThose()
    {
        var business = await Widgets();
        var shop = new InventoryLocation { Key = Guid.NewGuid(), Name = "Shop" };
        ApplicationData.Process(business, [shop, new InventoryLocation { Key = Guid.NewGuid(), Name = "Store" }]);
        await Save(new InventoryTransferForm { FileID = business }, $"{{\"Date\":\"2026-03-10\",\"ToInventoryLocation\":\"{shop.Key}\",\"Lines\":[{{\"Item\":\"{Single<InventoryItem>(business).Key}\",\"Qty\":5}}]}}");
        // Only the shop is chosen.
        var page = await Report<InventoryQuantityByLocation>(business, "InventoryQuantityByLocation", new InventoryQuantityByLocationForm(), $"{{\"Date\":\"2026-03-31\",\"CustomInventoryLocations\":true,\"InventoryLocations\":[\"{shop.Key}\"]}}", key => new InventoryQuantityByLocationView { Key = key });
        // One figure only: the shop's 5.
        Assert.Equal(["5"], Row(page, "Widget"));
        // The unchosen Store location is not shown.
        Assert.DoesNotContain(">Store<", page);
    }
}
