using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ConsolidateBalanceSheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Divisions;

/// <summary>
/// The tax, division, equity and cash flow reports as a user makes them from the Reports tab, in a
/// business holding, in January and February 2026: shares issued for 1000, a sales invoice (300 net, 30 of 10% tax; 200 of
/// it in the Shop division) half received in February, a purchase invoice of 50 rent and 5 tax,
/// a payment of 10 to the tax account, and a journal entry moving 40 from sales to rent.
/// </summary>
[Collection(nameof(Server))]
public class TaxEquityReportsTests(Server server)
{
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    readonly ProfitAndLossStatementAccount rent = new() { Key = Guid.NewGuid(), Name = "Rent" };
    readonly TaxCode vat = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TwoAccountsWebdotNet.Model.Enums.TaxRate.CustomRate, Rate = 10 };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly BalanceSheetAccount capital = new() { Key = Guid.NewGuid(), Name = "Share capital", Group = ChartOfAccountGroups.Equity };

    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        await server.Save(new DivisionForm { FileID = business }, "{\"Name\":\"Shop\"}");
        var shop = ApplicationData.Get(business).OfType<Division>().Single();
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Acme" };
        var supplier = new Supplier { Key = Guid.NewGuid(), Name = "Landlord" };
        var invoice = new SalesInvoice
        {
            Key = Guid.NewGuid(), IssueDate = new(2026, 1, 10), Customer = customer.Key, Reference = "INV-1",
            Lines = [new() { Account = sales.Key, SalesUnitPrice = 200, TaxCode = vat.Key, Division = shop.Key }, new() { Account = sales.Key, SalesUnitPrice = 100, TaxCode = vat.Key }],
        };
        ApplicationData.Process(business, [sales, rent, vat, bank, capital, customer, supplier, invoice,
            new Receipt { Key = Guid.NewGuid(), Date = new(2026, 1, 2), ReceivedIn = bank.Key, Lines = [new() { Account = capital.Key, Amount = 1000, LineDescription = "Shares issued" }] },
            new Receipt { Key = Guid.NewGuid(), Date = new(2026, 2, 5), ReceivedIn = bank.Key, Customer = customer.Key, Lines = [new() { Account = AccountKeys.AccountsReceivable, Amount = 165, AccountsReceivableCustomer = customer.Key, AccountsReceivableSalesInvoice = invoice.Key }] },
            new PurchaseInvoice { Key = Guid.NewGuid(), IssueDate = new(2026, 2, 3), Supplier = supplier.Key, Reference = "PI-1", Lines = [new() { Account = rent.Key, PurchaseUnitPrice = 50, TaxCode = vat.Key }] },
            new Payment { Key = Guid.NewGuid(), Date = new(2026, 2, 10), PaidFrom = bank.Key, Lines = [new() { Account = AccountKeys.TaxPayable, Amount = 10 }] },
            new JournalEntry { Key = Guid.NewGuid(), Date = new(2026, 2, 15), Reference = "JE-1", Lines = [new() { Account = rent.Key, Debit = 40 }, new() { Account = sales.Key, Credit = 40 }] }]);
        return business;
    }

    static string Path(string url) => url.Split('?')[0];

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// Opens the report's list from the Reports tab, saves a new report through the form its New
    /// Report button opens, and gives the view its row links to.
    /// </summary>
    async Task<(string Url, string Page)> Create(string business, BusinessTemplate list, Form form, string json)
    {
        var listUrl = Links(await server.Client.GetStringAsync(new Reports { FileID = business }.ToUrl())).Single(x => Path(x) == Path(list.ToUrl()));
        Assert.Contains(Path(form.ToUrl()), Links(await server.Client.GetStringAsync(listUrl)).Select(Path));
        Assert.True((int)(await server.Save(form, json)).StatusCode < 400);
        var view = Links(await server.Client.GetStringAsync(listUrl)).Last(x => Path(x).EndsWith("-view"));
        return (view, await server.Client.GetStringAsync(view));
    }

    /// <summary>The texts of the cells of the report's row of that name that holds figures, each with the link it has (null for none).</summary>
    static (string Text, string Url)[] Row(string page, string name) => Regex.Matches(page, $@"<tr[^>]*>(?:(?!</tr>).)*?>{Regex.Escape(name)}</td>((?:(?!</tr>).)*)</tr>", RegexOptions.Singleline)
        .Select(x => Regex.Matches(x.Groups[1].Value, @"<td[^>]*>(?:<a href=""([^""]*)""[^>]*>)?([^<]*)").Select(y => (WebUtility.HtmlDecode(y.Groups[2].Value), y.Groups[1].Success ? WebUtility.HtmlDecode(y.Groups[1].Value) : null)).ToArray())
        .FirstOrDefault(x => x.Any(y => y.Item1.Trim().Length > 0)) ?? [];

    static string[] Texts(string page, string name) => Row(page, name).Select(x => x.Text).ToArray();

    /// <summary>Saves other options through the report's edit form (the view's Edit button) and gives the view again.</summary>
    async Task<string> Edit(string view, Form edit, string json)
    {
        Assert.Contains(Path(edit.ToUrl()), Links(await server.Client.GetStringAsync(view)).Select(Path));
        Assert.True((int)(await server.Save(edit, json)).StatusCode < 400);
        return await server.Client.GetStringAsync(view);
    }

    // Profit and loss lines of no division: the sales line of 100 and the journal entry, not the Shop's 200.
    [Fact]
    public async Task TheDivisionExceptionReportTotalsWhatNamesNoDivision()
    {
        var business = await NewBusiness();
        var (view, page) = await Create(business, new DivisionExceptionReportList { FileID = business }, new DivisionExceptionReportForm { FileID = business }, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Equal(["140.00 Cr"], Texts(page, "Sales"));
        Assert.Equal(["90.00 Dr"], Texts(page, "Rent"));
        var lines = await server.Client.GetStringAsync(Row(page, "Sales")[0].Url);
        Assert.Contains("INV-1", lines);
        Assert.Contains("JE-1", lines);
        Assert.DoesNotContain("200.00", lines);

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.DivisionExceptionReport>());
        page = await Edit(view, new DivisionExceptionReportForm { FileID = business, Key = report.Key }, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"}");
        Assert.Equal(["100.00 Cr"], Texts(page, "Sales"));
        Assert.Empty(Row(page, "Rent"));
    }

    // On accrual basis the invoices' tax as issued; on cash basis only the half of the sales invoice received, when received.
    [Fact]
    public async Task TaxTransactionsListTheInvoicesTaxOnEitherBasis()
    {
        var business = await NewBusiness();
        var (view, page) = await Create(business, new TaxTransactionsList { FileID = business }, new TaxTransactionsForm { FileID = business }, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\",\"AccountingMethod\":\"AccrualBasis\"}");
        Assert.Equal(["300.00 Cr", "30.00 Cr"], Texts(page, "01/10/2026 Sales Invoice INV-1"));
        Assert.Equal(["50.00 Dr", "5.00 Dr"], Texts(page, "02/03/2026 Purchase Invoice PI-1"));
        Assert.Contains("INV-1", await server.Client.GetStringAsync(Row(page, "01/10/2026 Sales Invoice INV-1")[1].Url));

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.TaxTransactions>());
        page = await Edit(view, new TaxTransactionsForm { FileID = business, Key = report.Key }, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\",\"AccountingMethod\":\"CashBasis\"}");
        Assert.Contains("Cash basis", page);
        Assert.Equal(["150.00 Cr", "15.00 Cr"], Texts(page, "02/05/2026 Sales Invoice INV-1"));
        Assert.DoesNotContain("PI-1", page);
    }

    // Per account that taxed lines post to, what each tax code and no code hold; on cash basis the unpaid purchase drops out and the sales received come in.
    [Fact]
    public async Task TheTaxAuditSplitsEachAccountByTaxCode()
    {
        var business = await NewBusiness();
        var (view, page) = await Create(business, new TaxAuditList { FileID = business }, new TaxAuditForm { FileID = business }, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Equal(["50.00 Dr"], Texts(page, "VAT 10%"));
        Assert.Equal(["40.00 Dr"], Texts(page, "No tax code"));
        var tax = page[page.IndexOf(">Tax Payable<")..];
        Assert.Equal(["5.00 Dr"], Texts(tax, "VAT 10%"));
        Assert.Equal(["10.00 Dr"], Texts(tax, "No tax code"));
        var lines = await server.Client.GetStringAsync(Row(tax, "VAT 10%")[0].Url);
        Assert.Contains("PI-1", lines);
        Assert.DoesNotContain("INV-1", lines);
        Assert.DoesNotContain(">Sales<", page);

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.TaxAudit>());
        page = await Edit(view, new TaxAuditForm { FileID = business, Key = report.Key }, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\",\"AccountingMethod\":\"CashBasis\"}");
        Assert.DoesNotContain(">Rent<", page);
        Assert.Equal(["150.00 Cr"], Texts(page, "VAT 10%"));
        Assert.Equal(["15.00 Cr"], Texts(page[page.IndexOf(">Tax Payable<")..], "VAT 10%"));
    }

    // Two periods side by side: January's tax on sales is owed at the start of February, when the tax on the purchase and the payment come in.
    [Fact]
    public async Task TheTaxReconciliationComparesTwoPeriods()
    {
        var business = await NewBusiness();
        const string periods = "\"Periods\":[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"},{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}]";
        var (view, page) = await Create(business, new TaxReconciliationList { FileID = business }, new TaxReconciliationForm { FileID = business }, "{" + periods + "}");
        Assert.Equal(["-", "(30.00)"], Texts(page, "Opening balance"));
        Assert.Equal(["-", "10.00"], Texts(page, "Payments"));
        Assert.Equal(["(30.00)", "-"], Texts(page, "Tax on sales"));
        Assert.Equal(["-", "5.00"], Texts(page, "Tax on purchases"));
        Assert.Contains("INV-1", await server.Client.GetStringAsync(Row(page, "Tax on sales")[0].Url));
        Assert.Contains(">Payment<", await server.Client.GetStringAsync(Row(page, "Payments")[1].Url));

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.TaxReconciliation>());
        page = await Edit(view, new TaxReconciliationForm { FileID = business, Key = report.Key }, "{" + periods + ",\"AccountingMethod\":\"CashBasis\"}");
        Assert.Equal(["-", "(15.00)"], Texts(page, "Tax on sales"));
        Assert.Equal(["-", "-"], Texts(page, "Tax on purchases"));
    }

    // Each equity account from its opening balance to its closing one, retained earnings taking each period's profit; rounding is an option of the edit form.
    [Fact]
    public async Task TheStatementOfChangesInEquityCarriesProfitIntoRetainedEarnings()
    {
        var business = await NewBusiness();
        const string periods = "\"Periods\":[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"},{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}]";
        var (view, page) = await Create(business, new StatementOfChangesInEquityList { FileID = business }, new StatementOfChangesInEquityForm { FileID = business }, "{" + periods + "}");
        Assert.Equal(["-", "1,000.00"], Texts(page[page.IndexOf(">Share capital<")..], "Balance at beginning of period"));
        Assert.Equal(["1,000.00", "-"], Texts(page, "Shares issued"));
        Assert.Equal(["300.00", "(50.00)"], Texts(page, "Profit (loss) for the period"));
        Assert.Equal(["-", "300.00"], Texts(page[page.IndexOf(">Retained Earnings<")..], "Balance at beginning of period"));
        Assert.Contains("Shares issued", await server.Client.GetStringAsync(Row(page, "Shares issued")[0].Url));

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.StatementOfChangesInEquity>());
        page = await Edit(view, new StatementOfChangesInEquityForm { FileID = business, Key = report.Key }, "{" + periods + ",\"Rounding\":\"WholeNumbers\"}");
        Assert.Equal(["1,000", "-"], Texts(page, "Shares issued"));
    }

    // Both methods explain the change in cash: 1000 of shares in January; in February 165 received less 10 of tax paid.
    [Fact]
    public async Task TheCashFlowStatementsMovementIsTheChangeInCash()
    {
        var business = await NewBusiness();
        const string periods = "\"Periods\":[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"},{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}]";
        var (view, page) = await Create(business, new CashFlowStatementList { FileID = business }, new CashFlowStatementForm { FileID = business }, "{" + periods + "}");
        Assert.Equal(["300.00", "(50.00)"], Texts(page, "Net profit (loss)"));
        Assert.Equal(["(330.00)", "165.00"], Texts(page, "Accounts receivable"));
        Assert.Equal(["1,000.00", "155.00"], Texts(page, "Net increase (decrease) in cash held"));
        Assert.Equal(["-", "1,000.00"], Texts(page, "Cash at the beginning of the period"));
        Assert.Equal(["1,000.00", "1,155.00"], Texts(page, "Cash at the end of the period"));
        Assert.Contains(">Receipt<", await server.Client.GetStringAsync(Row(page, "Accounts receivable")[1].Url));

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.CashFlowStatement>());
        page = await Edit(view, new CashFlowStatementForm { FileID = business, Key = report.Key }, "{" + periods + ",\"Method\":\"DirectMethod\"}");
        Assert.Contains("Direct Method", page);
        Assert.Empty(Row(page, "Accounts receivable"));
        Assert.Equal(["-", "5.00"], Texts(page, "Tax Payable"));
        Assert.Equal(["1,000.00", "155.00"], Texts(page, "Net increase (decrease) in cash held"));
    }

    // The Shop division's balance sheet on two dates, balanced by what the other divisions owe it; on cash basis only the half received counts.
    [Fact]
    public async Task TheConsolidatedBalanceSheetBalancesEachDivision()
    {
        var business = await NewBusiness();
        var shop = Assert.Single(ApplicationData.Get(business).OfType<Division>()).Key;
        var periods = $"\"Periods\":[{{\"Date\":\"2026-02-28\",\"Division\":\"{shop}\"}},{{\"Date\":\"2026-01-31\",\"Division\":\"{shop}\"}}]";
        var (view, page) = await Create(business, new ConsolidateBalanceSheetList { FileID = business }, new ConsolidateBalanceSheetForm { FileID = business }, "{" + periods + "}");
        Assert.Equal(["440.00", "440.00", "220.00", "220.00"], Texts(page, "Interdivisional loan"));
        Assert.Equal(["40.00", "-", "20.00", "20.00"], Texts(page, "Tax Payable"));
        Assert.Equal(["400.00", "-", "200.00", "200.00"], Texts(page, "Retained Earnings"));
        Assert.Contains("INV-1", await server.Client.GetStringAsync(Row(page, "Tax Payable")[2].Url));

        var report = Assert.Single(ApplicationData.Get(business).OfType<TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet>());
        page = await Edit(view, new ConsolidateBalanceSheetForm { FileID = business, Key = report.Key }, "{" + periods + ",\"AccountingMethod\":\"CashBasis\"}");
        Assert.Equal(["110.00", "110.00", "110.00", "-"], Texts(page, "Interdivisional loan"));
        Assert.Equal(["10.00", "-", "10.00", "-"], Texts(page, "Tax Payable"));
    }

    // Shares issued for rent in March move no cash: the indirect method adds the rent back and shows no financing.
    [Fact]
    public async Task ANonCashEntryAcrossSectionsLeavesTheCashFlowAtNothing()
    {
        var business = await NewBusiness();
        ApplicationData.Process(business, new JournalEntry { Key = Guid.NewGuid(), Date = new(2026, 3, 10), Lines = [new() { Account = rent.Key, Debit = 70 }, new() { Account = capital.Key, Credit = 70 }] });
        var (_, page) = await Create(business, new CashFlowStatementList { FileID = business }, new CashFlowStatementForm { FileID = business }, "{\"Periods\":[{\"FromDate\":\"2026-03-01\",\"ToDate\":\"2026-03-31\"}]}");
        Assert.Equal(["(70.00)"], Texts(page, "Net profit (loss)"));
        Assert.Equal(["70.00"], Texts(page, "Rent"));
        Assert.Equal(["-"], Texts(page, "Share capital"));
        Assert.Equal(["1,155.00"], Texts(page, "Cash at the end of the period"));
    }
}
