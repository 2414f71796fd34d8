/*
 * Drives custom reports and report optimizations two ways: over HTTP through the shared Server
 * fixture, scraping the returned HTML with regular expressions, and directly through
 * CustomReportView.GetViewModel for the filter, grouping and accounting-basis cases. Each test
 * first calls NewBusiness, which writes master records straight into ApplicationData and then
 * saves four transactions through the forms, giving ten ledger lines whose amounts the assertions
 * trace. The master records are instance fields, and xUnit builds a new instance for each test, so
 * every test gets fresh keys. Links, Link, Figures, Rows and Row all depend on the markup the
 * views emit.
 */
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business.JournalEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomReports;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReportOptimizationReports;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>Custom reports and report optimizations as a user makes them, in a business holding an invoice, a receipt, a payment and a journal entry.</summary>
[Collection(nameof(Server))]
public class CustomReportsTests(Server server)
{
    /// <summary>
    /// Keyed by fresh Guids; NewBusiness inserts them, and the JSON bodies refer to them by key.
    /// </summary>
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    readonly ProfitAndLossStatementAccount rent = new() { Key = Guid.NewGuid(), Name = "Rent" };
    /// <summary>
    /// A custom 10% rate: 100 of sales carries 10 of tax, and the 44 payment line splits into 40 of
    /// rent and 4 of tax, as the assertions expect.
    /// </summary>
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 10 };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Acme Ltd" };

    /// <summary>
    /// Any status below 400 counts as saved, so the redirect a form answers with passes.
    /// </summary>
    async Task Save(HttpFramework.HttpHandler form, string json) => Assert.True((int)(await server.Save(form, json)).StatusCode < 400);

    /// <summary>
    /// Sales of 100 and 10 of tax invoiced on 10 January and received on 20 January; rent of 40 and
    /// 4 of tax paid on 25 January; 15 moved from sales to rent by a journal entry on 5 February.
    /// </summary>
    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        // Process writes the master records directly, before any transaction refers to them.
        ApplicationData.Process(business, [sales, rent, vat, bank, customer]);
        // Qty 2 at 50 gives sales of 100, tax of 10 and a receivable of 110, which makes three
        // ledger lines.
        await Save(new SalesInvoiceForm { FileID = business }, $"{{\"Customer\":\"{customer.Key}\",\"IssueDate\":\"2026-01-10\",\"Reference\":\"INV-1\",\"Lines\":[{{\"Account\":\"{sales.Key}\",\"Qty\":2,\"SalesUnitPrice\":50,\"TaxCode\":\"{vat.Key}\"}}]}}");
        var invoice = Assert.Single(ApplicationData.Get(business).OfType<SalesInvoice>());
        // Clears the whole 110 receivable of the invoice with two lines: a bank debit and a
        // receivable credit.
        await Save(new ReceiptForm { FileID = business }, $"{{\"Date\":\"2026-01-20\",\"ReceivedIn\":\"{bank.Key}\",\"PaidBy\":\"Customer\",\"Customer\":\"{customer.Key}\",\"Lines\":[{{\"Account\":\"{AccountKeys.AccountsReceivable}\",\"Amount\":110,\"AccountsReceivableSalesInvoice\":\"{invoice.Key}\"}}]}}");
        // Three lines: rent 40, tax 4 and a bank credit of 44.
        await Save(new PaymentForm { FileID = business }, $"{{\"Date\":\"2026-01-25\",\"PaidFrom\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{rent.Key}\",\"Amount\":44,\"TaxCode\":\"{vat.Key}\"}}]}}");
        // Rent debit 15 and sales credit 15, two more lines for ten in all.
        await Save(new JournalEntryForm { FileID = business }, $"{{\"Date\":\"2026-02-05\",\"Narration\":\"Reclass\",\"Lines\":[{{\"Account\":\"{rent.Key}\",\"Debit\":15}},{{\"Account\":\"{sales.Key}\",\"Credit\":15}}]}}");
        return business;
    }

    /// <summary>
    /// Every href value on the page, HTML-decoded so that &amp;amp; in query strings becomes &amp;
    /// and the link can be requested.
    /// </summary>
    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// Matches 'path?' as a prefix, so the link must carry a query string. First throws when the
    /// page has none, which fails the test.
    /// </summary>
    static string Link(string page, string path) => Links(page).First(x => x.StartsWith(path + "?"));

    /// <summary>The figures of a report optimization's row, in its order.</summary>
    static string[] Figures(string page, string row) => Regex.Matches(Regex.Match(page, $@"class=""rowName""[^>]*>{Regex.Escape(row)}</div></td>(.*?)</tr>", RegexOptions.Singleline).Groups[1].Value, @">(-?[\d,.]+)</a>|>(-?[\d,.]+)</span>")
        .Select(x => x.Groups[1].Success ? x.Groups[1].Value : x.Groups[2].Value).ToArray();

    [Fact]
    public async Task AReportOptimizationDefinedInSettingsShowsTheTaxOfItsReportsPeriod()
    {
        var business = await NewBusiness();
        // The figures are reporting categories made from Settings, each kind on its page under Reporting Categories.
        var categories = await server.Client.GetStringAsync(Link(await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl()), "/reporting-categories"));
        // Each form is reached by following links from Settings to the category list to the form,
        // and the category is posted as a Json form field.
        foreach (var (kind, name) in new[] { ("tax-code", "Taxable sales"), ("tax-amount", "Tax") })
            Assert.True((int)(await server.Client.PostAsync(Link(await server.Client.GetStringAsync(Link(categories, $"/{kind}-reporting-categories")), $"/{kind}-reporting-category-form"),
                new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = $"{{\"Name\":\"{name}\",\"TaxCodes\":[\"{vat.Key}\"]}}" }))).StatusCode < 400);
        // Each kind was created once, so exactly one of each is expected.
        var net = ApplicationData.Get(business).OfType<TaxCodeReportingCategory>().Single();
        var tax = ApplicationData.Get(business).OfType<TaxAmountReportingCategory>().Single();
        // A marker is stored in Column1 as the Guid that GetGuidByType gives its type, next to the
        // category keys.
        Guid Marker<T>() => TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(T));

        var list = Link(await server.Client.GetStringAsync(new Settings { FileID = business }.ToUrl()), "/report-optimizations");
        var form = Link(await server.Client.GetStringAsync(list), "/report-optimization-form");
        // Sales: the tax-code category on sales with the sign reversed. Output tax: the tax-amount
        // category on sales, reversed. Input tax: the same category on purchases, with the sign
        // kept.
        await Save(new ReportOptimizationForm { FileID = business }, $"{{\"Name\":\"VAT return\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\",\"Items2\":["
            + $"{{\"Name\":\"Sales\",\"Column1\":[\"{net.Key}\",\"{Marker<ReportOptimizationTaxSales>()}\",\"{Marker<ReverseSignReportingCategory>()}\"]}},"
            + $"{{\"Name\":\"Output tax\",\"Column1\":[\"{tax.Key}\",\"{Marker<ReportOptimizationTaxSales>()}\",\"{Marker<ReverseSignReportingCategory>()}\"]}},"
            + $"{{\"Name\":\"Input tax\",\"Column1\":[\"{tax.Key}\",\"{Marker<ReportOptimizationTaxPurchases>()}\"]}}]}}");
        var optimization = Assert.Single(ApplicationData.Get(business).OfType<ReportOptimization2>());
        // Its own view shows it over its own period, the year.
        var own = await server.Client.GetStringAsync(Link(await server.Client.GetStringAsync(list), "/report-optimization-view"));
        // Over the year, sales read 100 and input tax reads 4 from the payment. The journal's 15
        // carries no tax code.
        Assert.Equal("100 4", string.Join(" ", Figures(own, "Sales").Concat(Figures(own, "Input tax"))));

        var reports = Link(await server.Client.GetStringAsync(list), "/report-optimization-report-list");
        Assert.Contains("/report-optimization-report-form?", await server.Client.GetStringAsync(reports));
        // The report narrows the optimization to January and is saved through its own form.
        await Save(new ReportOptimizationReportForm { FileID = business }, $"{{\"ReportOptimization\":\"{optimization.Key}\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Description\":\"January\"}}");
        var report = Assert.Single(ApplicationData.Get(business).OfType<ReportOptimizationReport>());
        var view = Link(await server.Client.GetStringAsync(reports), "/report-optimization-report-view");
        var page = await server.Client.GetStringAsync(view);
        // January holds all three figures: 100 of sales and 10 of output tax from the invoice, and
        // 4 of input tax from the payment.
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
        // The same view URL still works because the edit kept the report's key.
        page = await server.Client.GetStringAsync(view);
        // With 10 January outside the period, sales fall to 0, while the payment on 25 January
        // still gives 4.
        Assert.Equal(["0"], Figures(page, "Sales"));
        Assert.Equal(["4"], Figures(page, "Input tax"));
    }

    /// <summary>The rows of a custom report's table but the blank ones, each as its cells' texts joined by "|".</summary>
    static string[] Rows(string page) => Regex.Matches(page[page.IndexOf("<tbody>")..], @"<tr>(.*?)</tr>", RegexOptions.Singleline)
        .Select(x => string.Join("|", Regex.Matches(x.Groups[1].Value, @"<td[^>]*>(.*?)</td>").Select(c => WebUtility.HtmlDecode(c.Groups[1].Value)))).Where(x => !string.IsNullOrWhiteSpace(x)).ToArray();

    [Fact]
    public async Task ACustomReportMadeFromTheReportsTabShowsTheLedgerLinesItPicks()
    {
        var business = await NewBusiness();
        // The list is reached from the Reports tab's link.
        var list = Link(await server.Client.GetStringAsync(new Reports { FileID = business }.ToUrl()), "/custom-reports");
        Assert.Contains("/custom-report-form?", await server.Client.GetStringAsync(list));
        // Four columns, so each row reads date|account|debit|credit.
        const string columns = "\"Select\":[{\"SelectPrimaryField\":\"Date\"},{\"SelectPrimaryField\":\"Account\"},{\"SelectPrimaryField\":\"Debit\"},{\"SelectPrimaryField\":\"Credit\"}]";
        // The filter keeps ledger lines whose account name contains 'Sales'.
        await Save(new CustomReportForm { FileID = business }, "{\"Name\":\"Sales lines\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-12-31\"," + columns
            + ",\"HasWhere\":true,\"Where\":[{\"WherePrimaryField\":\"Account\",\"StringOperator\":\"Contains\",\"String\":\"Sales\"}]}");
        var report = Assert.Single(ApplicationData.Get(business).OfType<CustomReport>());
        var page = await server.Client.GetStringAsync(list);
        Assert.Contains("Sales lines", page);
        var view = Link(page, "/custom-report-view");
        page = await server.Client.GetStringAsync(view);
        Assert.Contains(">Account</th>", page);
        // The invoice's credit of 100 and the journal's credit of 15, with dates printed month
        // first. The total row has an empty date and account, a debit of 0 and a credit of 115.
        Assert.Equal(["01/10/2026|Sales||100", "02/05/2026|Sales||15", "||0|115"], Rows(page));
        // Its Export button sends the table's text, which comes back as a file to download.
        var export = Regex.Match(WebUtility.HtmlDecode(page), @"f\.action = '([^']*)'").Groups[1].Value;
        // The server answers with the posted content as an attachment named by the filename field,
        // which is read back through FileNameStar.
        var file = await server.Client.PostAsync(export, new FormUrlEncodedContent(new Dictionary<string, string> { ["filename"] = "Sales lines.csv", ["content"] = "\"Sales\",\"100\"" }));
        Assert.Equal("Sales lines.csv", file.Content.Headers.ContentDisposition?.FileNameStar);
        Assert.Equal("\"Sales\",\"100\"", await file.Content.ReadAsStringAsync());

        // The edit form drops the filter and groups by account, each group summed on one row.
        Assert.Contains("/custom-report-form?", Link(page, "/custom-report-form"));
        // Saving under the same key replaces the report: January only, grouped by account and
        // collapsed.
        await Save(new CustomReportForm { FileID = business, Key = report.Key }, "{\"Name\":\"By account\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"," + columns
            + ",\"HasGroupBy\":true,\"GroupsToCollapse\":true,\"GroupBy\":[{\"GroupByPrimaryField\":\"Account\"}]}");
        page = await server.Client.GetStringAsync(view);
        Assert.Contains("By account", page);
        // One row per account in order of first appearance, each showing its first line's date and
        // summed columns. Tax Payable has 4 debit from the payment and 10 credit from the invoice,
        // and Cash At Bank has 110 received and 44 paid. Both sides total 264, and the journal of
        // 5 February falls outside the period.
        Assert.Equal(["01/10/2026|Sales||100", "01/10/2026|Tax Payable|4|10", "01/10/2026|Accounts receivable|110|110", "01/20/2026|Cash At Bank|110|44", "01/25/2026|Rent|40|", "||264|264"], Rows(page));
    }

    /// <summary>
    /// An unsaved report over 2026 that selects account and base amount. Called with no filters,
    /// HasWhere is true but nothing is filtered.
    /// </summary>
    static CustomReport Report(params CustomReport.WhereElement[] where) => new()
    {
        FromDate = new DateTime(2026, 1, 1), ToDate = new DateTime(2026, 12, 31), HasWhere = true, Where = where,
        Select = [new() { SelectPrimaryField = new() { Name = "Account" } }, new() { SelectPrimaryField = new() { Name = "BaseAmount" } }],
    };

    /// <summary>
    /// A field reference given only by Name, which is enough for the filters, groupings and sorts
    /// here.
    /// </summary>
    static MemberInfo Field(string name) => new() { Name = name };

    /// <summary>The lines a report keeps, as "account amount".</summary>
    static string[] Lines(string business, CustomReport report) =>
        CustomReportView.GetViewModel(report, business).Rows.Select(x => string.Join(" ", x.Cells.Select(c => c is decimal d ? d.ToString("0.##") : c))).ToArray();

    [Fact]
    public async Task EachFilterKeepsTheLinesItsOperatorSays()
    {
        var business = await NewBusiness();
        // How many of the ten lines a single filter keeps.
        int count(CustomReport.WhereElement where) => Lines(business, Report(where)).Length;
        // No filter keeps all ten lines. Base amounts are debits positive and credits negative, as
        // 'Tax Payable -10' later shows.
        Assert.Equal(10, Lines(business, Report()).Length);

        // Text: contains is case-sensitive; an empty text filters nothing.
        Assert.Equal(["Rent 40", "Rent 15"], Lines(business, Report(new CustomReport.WhereElement { WherePrimaryField = Field("Account"), String = "Rent" })));
        // Lower-case 'rent' matches nothing.
        Assert.Equal(0, count(new() { WherePrimaryField = Field("Account"), String = "rent" }));
        // Ten lines minus the two rent lines.
        Assert.Equal(8, count(new() { WherePrimaryField = Field("Account"), StringOperator = StringOperator.DoesNotContain, String = "Rent" }));
        Assert.Equal(10, count(new() { WherePrimaryField = Field("Account"), StringOperator = StringOperator.DoesNotContain }));
        Assert.Equal((10, 0), (count(new() { WherePrimaryField = Field("Account"), StringOperator = StringOperator.HasValue }), count(new() { WherePrimaryField = Field("Account"), StringOperator = StringOperator.HasNoValue })));

        // Numbers: a missing value counts as zero.
        Assert.Equal(["Accounts receivable 110", "Cash At Bank 110"], Lines(business, Report(new CustomReport.WhereElement { WherePrimaryField = Field("Debit"), DecimalOperator = DecimalOperator.GreaterThan, Decimal = 100 })));
        // Debits under 10 are the five credit-only lines, whose missing debit counts as 0, plus
        // the payment's 4 of tax, making six.
        Assert.Equal(6, count(new() { WherePrimaryField = Field("Debit"), DecimalOperator = DecimalOperator.LessThan, Decimal = 10 }));
        // Five debit lines and five credit lines, none with both.
        Assert.Equal((5, 5), (count(new() { WherePrimaryField = Field("Credit"), DecimalOperator = DecimalOperator.HasValue }), count(new() { WherePrimaryField = Field("Credit"), DecimalOperator = DecimalOperator.HasNoValue })));

        // Records: equal, not equal, with and without one; a record's own field through the secondary field.
        var ofCustomer = count(new() { WherePrimaryField = Field("Customer"), Object = customer.Key });
        // The exact count depends on which lines carry the customer. Only that it is neither none
        // nor all ten is fixed here, and the complements below follow from it.
        Assert.InRange(ofCustomer, 1, 9);
        Assert.Equal(10 - ofCustomer, count(new() { WherePrimaryField = Field("Customer"), ObjectOperator = ObjectOperator.DoesNotEqual, Object = customer.Key }));
        Assert.Equal((ofCustomer, 10 - ofCustomer), (count(new() { WherePrimaryField = Field("Customer"), ObjectOperator = ObjectOperator.HasValue }), count(new() { WherePrimaryField = Field("Customer"), ObjectOperator = ObjectOperator.HasNoValue })));
        // Filtering on the customer's Name containing 'Acme' keeps the same lines as equality with
        // the one customer.
        Assert.Equal(ofCustomer, count(new() { WherePrimaryField = Field("Customer"), WhereSecondaryField = Field("Name"), String = "Acme" }));

        // Yes/no and dates (both ends kept); filters add up.
        Assert.Equal(["Tax Payable -10", "Tax Payable 4"], Lines(business, Report(new CustomReport.WhereElement { WherePrimaryField = Field("IsTaxTransaction") })));
        // IsNot keeps the eight lines other than the two tax lines that the default operator
        // keeps.
        Assert.Equal(8, count(new() { WherePrimaryField = Field("IsTaxTransaction"), BooleanOperator = BooleanOperator.IsNot }));
        var january20To25 = new CustomReport.WhereElement { WherePrimaryField = Field("Date"), StartDate = new DateTime(2026, 1, 20), EndDate = new DateTime(2026, 1, 25) };
        // Both 20 and 25 January are inside, giving the receipt's two lines and the payment's
        // three.
        Assert.Equal(5, count(january20To25));
        Assert.Equal(["Rent 40"], Lines(business, Report(january20To25, new() { WherePrimaryField = Field("Account"), String = "Rent" })));
        // A filter of a field the ledger line has not is left out.
        Assert.Equal(10, count(new() { WherePrimaryField = Field("Nothing"), String = "x" }));
    }

    [Fact]
    public async Task GroupsNestAndCollapseAndTheOrderSortsWithinThem()
    {
        var business = await NewBusiness();
        // Groups by date and then by account, with lines sorted by base amount, largest first.
        var report = Report();
        (report.HasGroupBy, report.GroupBy) = (true, [new() { GroupByPrimaryField = Field("Date") }, new() { GroupByPrimaryField = Field("Account") }]);
        (report.HasOrderBy, report.OrderBy) = (true, [new() { OrderByPrimaryField = Field("BaseAmount"), SortOrder = SortOrder.Descending }]);

        // Two levels: each date holds a group of each account, whose lines are listed; groups come
        // in the order of their first line, the lines sorted down by amount.
        var groups = CustomReportView.GetViewModel(report, business).Groups.ToArray();
        // Four dates, one per document.
        Assert.Equal([new DateTime(2026, 1, 10), new DateTime(2026, 1, 20), new DateTime(2026, 1, 25), new DateTime(2026, 2, 5)], groups.Select(x => (DateTime)x.Value));
        // On 25 January the lines are Rent 40, Tax 4 and Bank -44, so after the descending sort
        // the account groups come in that order.
        Assert.Equal(["Rent", "Tax Payable", "Cash At Bank"], groups[2].Groups.Select(x => (string)x.Value));
        // Cash At Bank's group holds only the payment's -44 line.
        Assert.Equal(-44m, Assert.Single(groups[2].Groups.Last().Rows).Cells.Last());

        // Collapsed, the last level sums each group on one row; by one field only, there are no headers.
        report.GroupsToCollapse = true;
        groups = CustomReportView.GetViewModel(report, business).Groups.ToArray();
        // Collapsing turns the last level, account, into sum rows, so the date groups carry rows
        // rather than subgroups.
        Assert.Null(groups[0].Groups);
        // On 10 January each of the invoice's three accounts gets its own row, still sorted down.
        Assert.Equal(["Accounts receivable 110", "Tax Payable -10", "Sales -100"], groups[0].Rows.Select(x => string.Join(" ", x.Cells.Select(c => c is decimal d ? d.ToString("0.##") : c))));
        report.GroupBy = [new() { GroupByPrimaryField = Field("Account") }];
        // Sums over the year: receivable 110-110=0, bank 110-44=66, rent 40+15=55, tax 4-10=-6 and
        // sales -100-15=-115.
        Assert.Equal(["Accounts receivable 0", "Cash At Bank 66", "Rent 55", "Tax Payable -6", "Sales -115"], Lines(business, report));

        // A group of a field the ledger line has not is left out: plain lines, sorted down by amount.
        report.GroupBy = [new() { GroupByPrimaryField = Field("Nothing") }];
        // The largest line is the invoice's receivable of 110, and the last is the receipt's
        // credit of -110.
        Assert.Equal("Accounts receivable 110", Lines(business, report)[0]);
        Assert.Equal("Accounts receivable -110", Lines(business, report)[^1]);
    }

    [Fact]
    public async Task OnCashBasisAnInvoicesSalesCountWhenItIsReceived()
    {
        var business = await NewBusiness();
        // Sales lines only. On cash basis up to 19 January, the invoice has not yet been received.
        var report = Report(new CustomReport.WhereElement { WherePrimaryField = Field("Account"), String = "Sales" });
        (report.AccountingMethod, report.ToDate) = (AccountingBasis.Cash, new DateTime(2026, 1, 19));
        Assert.Empty(Lines(business, report));
        report.ToDate = new DateTime(2026, 1, 20);
        // By 20 January the receipt brings in the invoice's 100 of sales.
        Assert.Equal(["Sales -100"], Lines(business, report));
        (report.AccountingMethod, report.ToDate) = (AccountingBasis.Accrual, new DateTime(2026, 1, 19));
        // On accrual the invoice counts from its issue date, 10 January.
        Assert.Equal(["Sales -100"], Lines(business, report));
    }

    /// <summary>The texts of the cells of a report optimization's row, and whether the row is hidden.</summary>
    static (string[] Cells, bool Hidden) Row(string page, string name)
    {
        // Group 1 is present only when the row is styled display: none. Group 2 holds the row's
        // cells after the name.
        var row = Regex.Match(page, $@"<tr( style=""display: none"")?><td[^>]*><div class=""rowName""[^>]*>{Regex.Escape(name)}</div></td>(.*?)</tr>", RegexOptions.Singleline);
        // The row name is the failure message when no row matches.
        Assert.True(row.Success, name);
        // All tags are stripped from each cell, so linked figures and labels read as plain text.
        return (Regex.Matches(row.Groups[2].Value, @"<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Select(x => Regex.Replace(x.Groups[1].Value, "<[^>]*>", "")).ToArray(), row.Groups[1].Success);
    }

    [Fact]
    public async Task AReportOptimizationsFiguresFollowTheirMarkersAndItsAccountingBasis()
    {
        var business = await NewBusiness();
        // Written directly: a reversed and a plain tax-code category on VAT, a tax-amount category
        // with no tax codes, and a label.
        var reversed = new TaxCodeReversedReportingCategory { Key = Guid.NewGuid(), Name = "Net reversed", TaxCodes = [vat.Key] };
        var net = new TaxCodeReportingCategory { Key = Guid.NewGuid(), Name = "Net", TaxCodes = [vat.Key] };
        var none = new TaxAmountReportingCategory { Key = Guid.NewGuid(), Name = "No tax code" };
        var label = new ReportOptimizationLabel { Key = Guid.NewGuid(), Name = "Box" };
        ApplicationData.Process(business, [reversed, net, none, label]);
        // Builds a JSON array of keys, turning a Type into its marker Guid.
        string figures(params object[] keys) => "[" + string.Join(",", keys.Select(x => $"\"{(x is Type type ? TwoAccountsWebdotNet.Model.Object.GetGuidByType(type) : x)}\"")) + "]";
        // A heading-only row first, then rows for reversal with a label, zeroing, hiding and the
        // period markers.
        var items = "[{\"Name\":\"Returns\\n---\"},"
            + $"{{\"Name\":\"Reversed\",\"Column1\":{figures(reversed.Key)},\"Column2\":{figures(label.Key, reversed.Key)}}},"
            + $"{{\"Name\":\"Zeroed\",\"Column1\":{figures(net.Key, typeof(SetZeroIfNegativeReportingCategory))}}},"
            + $"{{\"Name\":\"Hidden\",\"Column1\":{figures(none.Key, typeof(HideIfEmptyReportingCategory))},\"Column2\":{figures(typeof(HideIfEmptyReportingCategory))}}},"
            + $"{{\"Name\":\"Period\",\"Column1\":{figures(typeof(ReportTranformationFromDate))},\"Column2\":{figures(typeof(ReportTranformationToDate))}}}]";
        // The period is 1–15 January, so only the invoice falls inside it.
        await Save(new ReportOptimizationForm { FileID = business }, $"{{\"Name\":\"Checks\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-15\",\"Columns\":\"One\",\"Items2\":{items}}}");
        var optimization = Assert.Single(ApplicationData.Get(business).OfType<ReportOptimization2>());
        var view = new ReportOptimizationView { FileID = business, Key = optimization.Key }.ToUrl();
        var page = await server.Client.GetStringAsync(view);

        Assert.Contains(">Returns</td>", page);
        // The invoice's sales of VAT (the payment's rent is after the period) read reversed; a label joins a figure as text.
        var row = Row(page, "Reversed");
        // Reversal turns the invoice's net sales into 100. In the second column the label's name
        // comes before the figure.
        Assert.Equal(["100", "Box 100"], row.Cells);
        Assert.False(row.Hidden);
        // The plain category over the same sales reads negative where the reversed one reads 100,
        // so SetZeroIfNegative shows 0.
        Assert.Equal("0", Row(page, "Zeroed").Cells[0]);
        // A category with no tax codes gathers no lines, so HideIfEmpty hides the row.
        Assert.True(Row(page, "Hidden").Hidden);
        // The period markers print the optimization's own from and to dates.
        Assert.Equal(["01/01/2026", "01/15/2026"], Row(page, "Period").Cells);

        // On cash basis the invoice, not yet received on 15 January, counts for nothing.
        optimization.HasAccountingMethod = optimization.AccountingMethod = true;
        // Both switches are set before Cash is chosen, and the whole object is then saved as JSON
        // under its own key.
        optimization.AccountingMethodOption = AccountingBasis.Cash;
        await Save(new ReportOptimizationForm { FileID = business, Key = optimization.Key }, Newtonsoft.Json.JsonConvert.SerializeObject(optimization));
        page = await server.Client.GetStringAsync(view);
        // The column header names the cash basis once the option takes effect.
        Assert.Contains($">{TwoAccountsWebdotNet.Globalization.Strings.CashBasis}</th>", page);
        // The invoice was received on 20 January, so it falls outside a cash-basis period that
        // ends on 15 January.
        Assert.Equal("0", Row(page, "Reversed").Cells[0]);
    }
}
