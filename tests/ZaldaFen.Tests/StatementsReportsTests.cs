using System.Net;
using System.Text.Json;
using ClosedXML.Excel;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ForecastProfitAndLossStatement;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Forecasts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerSummary;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.GeneralLedgerTransactions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatement;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.ProfitAndLossStatementActualVsBudget;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports.TrialBalance;

/// <summary>
/// The financial statements and ledger reports, each created from the Reports tab in a business
/// that holds, in January, an invoice of 1,000 to a customer and 300 of rent paid, and in
/// February 600 received against the invoice and a journal entry of 100 of rent from the bank.
/// </summary>
[Collection(nameof(Server))]
public class StatementsReportsTests(Server server)
{
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    readonly ProfitAndLossStatementAccount rent = new() { Key = Guid.NewGuid(), Name = "Rent" };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Acme Ltd" };
    readonly Division shop = new() { Key = Guid.NewGuid(), Name = "Shop" };

    const string Periods = "[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"},{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}]";

    async Task<string> NewBusiness()
    {
        var business = await server.NewBusiness();
        var invoice = new SalesInvoice { Key = Guid.NewGuid(), IssueDate = new DateTime(2026, 1, 10), Customer = customer.Key, Reference = "INV-1", Lines = [new() { Account = sales.Key, SalesUnitPrice = 1000, Division = shop.Key }] };
        ApplicationData.Process(business, [sales, rent, bank, customer, shop, invoice,
            new Payment { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 15), PaidFrom = bank.Key, Lines = [new() { Account = rent.Key, Amount = 300, Division = shop.Key }] },
            new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2026, 2, 5), ReceivedIn = bank.Key, PaidBy = PayerPayeeType.Customer, Customer = customer.Key,
                Lines = [new() { Account = AccountKeys.AccountsReceivable, Amount = 600, AccountsReceivableSalesInvoice = invoice.Key }] },
            new JournalEntry { Key = Guid.NewGuid(), Date = new DateTime(2026, 2, 20), Reference = "JE-1", Lines = [new() { Account = rent.Key, Debit = 100 }, new() { Account = AccountKeys.CashAtBank, Credit = 100 }] }]);
        return business;
    }

    static string[] Links(string page) => Regex.Matches(page, "href=\"([^\"]*)\"").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();

    /// <summary>
    /// Creates a report from the Reports tab as a user does: its link there opens its list, whose
    /// New Report button opens the form it is saved with; gives the key and the view the list links.
    /// </summary>
    async Task<(Guid Key, string View)> Create<TRecord>(string business, string json) where TRecord : TwoAccountsWebdotNet.Model.Object
    {
        var tab = await server.Client.GetStringAsync(new Reports { FileID = business }.ToUrl());
        var list = WebUtility.HtmlDecode(Regex.Match(tab, $"<li><a href=\"([^\"]*)\">{Regex.Escape(TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(typeof(TRecord).Name))}</a></li>").Groups[1].Value);
        var path = list.Split('?')[0][..^"list".Length];
        var form = Links(await server.Client.GetStringAsync(list)).First(x => x.StartsWith(path + "form?"));
        // No json: the record as the form opens with it, posted back untouched.
        await Post(form, json ?? JsonSerializer.Deserialize<string>(Regex.Match(await Get(form), @"JSON\.parse\((""(?:[^""\\]|\\.)*"")\)").Groups[1].Value));
        var key = ApplicationData.Get(business).OfType<TRecord>().Single().Key;
        return (key, Links(await server.Client.GetStringAsync(list)).Single(x => x.StartsWith(path + "view?")));
    }

    /// <summary>The texts of the cells of the row of that name, and the links of its figures.</summary>
    static (string[] Cells, string[] Links) Row(string page, string name)
    {
        var row = Regex.Match(page, $@"<tr[^>]*>\s*<td[^>]*>{Regex.Escape(name)}</td>((?:(?!</tr>).)*)</tr>", RegexOptions.Singleline);
        Assert.True(row.Success, name);
        var cells = Regex.Matches(row.Groups[1].Value, "<td[^>]*>(.*?)</td>", RegexOptions.Singleline).Select(x => WebUtility.HtmlDecode(Regex.Replace(x.Groups[1].Value, "<[^>]+>", "")).Trim()).ToArray();
        return (cells, Links(row.Groups[1].Value));
    }

    Task<HttpResponseMessage> Post(string form, string json) => server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }));

    Task<string> Get(string url) => server.Client.GetStringAsync(url);

    /// <summary>The rows of the report's export, which its Export button posts back to the view for: the name and four figures each.</summary>
    async Task<string[][]> Export(string view)
    {
        using var workbook = new XLWorkbook(new MemoryStream(await (await server.Client.PostAsync(view, new FormUrlEncodedContent([]))).Content.ReadAsByteArrayAsync()));
        return workbook.Worksheet(1).RowsUsed().Select(x => Enumerable.Range(1, 5).Select(i => x.Cell(i).GetString().Trim()).ToArray()).ToArray();
    }

    [Fact]
    public async Task TrialBalanceComparesTwoPeriodsAndEachFigureOpensItsLedgerLines()
    {
        var business = await NewBusiness();
        var page = await Get((await Create<TrialBalance>(business, $"{{\"Periods\":{Periods}}}")).View);

        // Debit and credit a period: January's profit of 700, February's loss of 100.
        Assert.Equal(["700.00", "", "", "100.00"], Row(page, "Net profit (loss)").Cells);
        Assert.Equal(["1,000.00", "", "400.00", ""], Row(page, "Accounts receivable").Cells);
        Assert.Equal(["", "700.00", "", "600.00"], Row(page, "Retained Earnings").Cells);
        var (rent, lines) = Row(page, "Rent");
        Assert.Equal(["300.00", "", "100.00", ""], rent);
        var february = await Get(lines[1]);
        Assert.Contains("JE-1", february);
        Assert.DoesNotContain("01/15/2026", february);
    }

    // The export holds the total rows and the groups' totals with the figures the page shows.
    [Fact]
    public async Task TheExportHoldsTheNetProfitAndTheTotals()
    {
        var business = await NewBusiness();
        var trialBalance = await Export((await Create<TrialBalance>(business, $"{{\"Periods\":{Periods}}}")).View);
        var balanceSheet = await Export((await Create<BalanceSheet>(business, "{\"Periods\":[{\"Date\":\"2026-01-31\"},{\"Date\":\"2026-02-28\"}]}")).View);

        Assert.Contains(["Net profit (loss)", "700", "", "", "100"], trialBalance);
        Assert.Equal(["", "2000", "2000", "700", "700"], trialBalance[^1]);
        Assert.Contains(["Net assets", "700", "600", "", ""], balanceSheet);
        Assert.Contains(["Total equity", "700", "600", "", ""], balanceSheet);
    }

    // A report made from its form as it opens, untouched, reads the period the form starts with: this year to date.
    [Fact]
    public async Task AReportMadeFromItsUntouchedFormOpensWithThisYearToDate()
    {
        var business = await NewBusiness();
        var today = DateTime.Today.ToString("MM/dd/yyyy", System.Globalization.CultureInfo.InvariantCulture);
        Assert.Contains(today, await Get((await Create<TrialBalance>(business, null)).View));
        Assert.Contains(today, await Get((await Create<ForecastProfitAndLossStatement>(business, null)).View));
    }

    [Fact]
    public async Task BalanceSheetBalancesAtEachDate()
    {
        var business = await NewBusiness();
        var page = await Get((await Create<BalanceSheet>(business, "{\"Periods\":[{\"Date\":\"2026-01-31\"},{\"Date\":\"2026-02-28\"}]}")).View);

        Assert.Equal(["(300.00)", "200.00"], Row(page, "Cash At Bank").Cells);
        Assert.Equal(["700.00", "600.00"], Row(page, "Net assets").Cells);
        Assert.Equal(["700.00", "600.00"], Row(page, "Total equity").Cells);
        Assert.Contains("/balance-sheet-transactions?", Row(page, "Accounts receivable").Links[0]);
    }

    // The statement's net profit is the trial balance's; on cash basis the invoice's income counts
    // when it is paid, and the edit form turns a statement to it.
    [Fact]
    public async Task ProfitAndLossNetProfitAgreesWithTheTrialBalanceAndItsEditFormTurnsItToCashBasis()
    {
        var business = await NewBusiness();
        var (key, view) = await Create<ProfitAndLossStatement>(business, $"{{\"Periods\":{Periods}}}");
        var page = await Get(view);
        var trialBalance = await Get((await Create<TrialBalance>(business, $"{{\"Periods\":{Periods}}}")).View);
        Assert.Equal(["700.00", "(100.00)"], Row(page, "Net profit (loss)").Cells);
        Assert.Equal(["700.00", "", "", "100.00"], Row(trialBalance, "Net profit (loss)").Cells);

        var edit = Links(page).First(x => x.StartsWith($"/profit-and-loss-statement-form?Key={key}"));
        await Post(edit, $"{{\"Periods\":{Periods},\"AccountingMethod\":\"CashBasis\",\"Description\":\"Cash\"}}");
        Assert.Equal(AccountingBasis.CashBasis, ApplicationData.Get(business).SingleOrDefault<ProfitAndLossStatement>(key).AccountingMethod);
        page = await Get(view);
        Assert.Contains("Cash basis", page);
        Assert.Equal(["-", "600.00"], Row(page, "Sales").Cells);
        Assert.Equal(["(300.00)", "500.00"], Row(page, "Net profit (loss)").Cells);
    }

    // A division's column counts its own lines; its balance sheet balances on the interdivisional loan.
    [Fact]
    public async Task ADivisionsColumnsCountItsLinesAndItsBalanceSheetBalancesOnTheInterdivisionalLoan()
    {
        var business = await NewBusiness();
        var profitAndLoss = await Get((await Create<ProfitAndLossStatement>(business, $"{{\"Periods\":[{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\"}},{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\",\"Division\":\"{shop.Key}\"}}]}}")).View);
        var balanceSheet = await Get((await Create<BalanceSheet>(business, $"{{\"Periods\":[{{\"Date\":\"2026-02-28\",\"Division\":\"{shop.Key}\"}}]}}")).View);

        Assert.Equal(["(400.00)", "(300.00)"], Row(profitAndLoss, "Rent").Cells);
        Assert.Equal(["600.00", "700.00"], Row(profitAndLoss, "Net profit (loss)").Cells);
        Assert.Equal(["700.00"], Row(balanceSheet, "Interdivisional loan").Cells);
        Assert.Equal(["700.00"], Row(balanceSheet, "Net assets").Cells);
        Assert.Equal(["700.00"], Row(balanceSheet, "Total equity").Cells);
    }

    [Fact]
    public async Task ActualVsBudgetShowsWhatIsLeftOfEachAccountsBudget()
    {
        var business = await NewBusiness();
        var page = await Get((await Create<ProfitAndLossStatementActualVsBudget>(business,
            $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\",\"Lines\":[{{\"Account\":\"{sales.Key}\",\"Amount\":1200}}]}}")).View);

        Assert.Equal(["1,000.00", "1,200.00", "83%", "200.00"], Row(page, "Sales").Cells);
        Assert.Equal(["(400.00)", "-", "-", "400.00"], Row(page, "Rent").Cells);
        Assert.Equal("600.00", Row(page, "Net profit (loss)").Cells[0]);
    }

    [Fact]
    public async Task GeneralLedgerSummaryMovesEachOpeningBalanceToItsClosingOneAndItsDebitsOpenTheirLines()
    {
        var business = await NewBusiness();
        var page = await Get((await Create<GeneralLedgerSummary>(business, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}")).View);

        var (bank, lines) = Row(page, "Cash At Bank");
        Assert.Equal(["300.00 Cr", "600.00", "100.00", "500.00 Dr", "200.00 Dr"], bank);
        var debits = await Get(lines[0]);
        Assert.Contains("Receipt", debits);
        Assert.DoesNotContain("JE-1", debits);
    }

    [Fact]
    public async Task GeneralLedgerTransactionsListsTheLinesOfItsAccountInItsPeriod()
    {
        var business = await NewBusiness();
        // Rent sits in a group within a group: the list still names each account once.
        var (costs, premises) = (new ProfitAndLossStatementGroup { Key = Guid.NewGuid(), Name = "Costs" }, new ProfitAndLossStatementGroup { Key = Guid.NewGuid(), Name = "Premises" });
        premises.Group = costs.Key;
        rent.Group = premises.Key;
        ApplicationData.Process(business, [costs, premises, rent]);
        var page = await Get((await Create<GeneralLedgerTransactions>(business, $"{{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\",\"Account\":\"{AccountKeys.CashAtBank}\"}}")).View);

        Assert.Contains("JE-1", page);
        Assert.Contains("02/05/2026", page);
        Assert.DoesNotContain("01/15/2026", page);
        Assert.Contains("/general-ledger-transactions-form?", page);
    }

    // A balance in a foreign currency stands at the rate in force at the period's end; the gain is
    // the period's, and its figure opens the revaluation line.
    [Fact]
    public async Task TrialBalanceRevaluesForeignBalancesAndTheGainOpensItsLine()
    {
        var business = await server.NewBusiness();
        var euro = new ForeignCurrency { Key = Guid.NewGuid(), Code = "EUR", Name = "Euro" };
        ApplicationData.Process(business, [sales, euro, new BankOrCashAccount { Key = bank.Key, Name = "Euro account", Currency = euro.Key },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2026, 1, 1), ExchangeRateValue = 1.1m },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2026, 2, 1), ExchangeRateValue = 1.2m },
            new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 10), ReceivedIn = bank.Key, Lines = [new() { Account = sales.Key, Amount = 100 }] }]);
        var page = await Get((await Create<TrialBalance>(business, $"{{\"Periods\":{Periods}}}")).View);

        Assert.Equal(["110.00", "", "120.00", ""], Row(page, "Cash At Bank").Cells);
        var (gain, lines) = Row(page, "Foreign exchange gains (losses)");
        Assert.Equal(["", "", "", "10.00"], gain);
        Assert.Matches(@">02/28/2026<(?:(?!</tr>).)*>Foreign exchange gains \(losses\)<(?:(?!</tr>).)*>10<", await Get(Assert.Single(lines)));
    }

    // Forecasts made in the settings recur each month; the statement sums them a period and copies the first to a budget.
    [Fact]
    public async Task ForecastProfitAndLossSumsTheMonthlyForecastsOfEachPeriod()
    {
        var business = await NewBusiness();
        var forecasts = new Forecasts { FileID = business }.ToUrl();
        var form = Links(await Get(forecasts)).First(x => x.StartsWith("/forecast-form?"));
        await Post(form, $"{{\"Description\":\"Sales\",\"Account\":\"{sales.Key}\",\"Amount\":500,\"StartDate\":\"2026-01-15\"}}");
        await Post(form, $"{{\"Description\":\"Rent\",\"Account\":\"{rent.Key}\",\"Amount\":-200,\"StartDate\":\"2026-01-01\",\"EndDate\":\"2026-01-31\"}}");
        var page = await Get((await Create<ForecastProfitAndLossStatement>(business, $"{{\"Periods\":{Periods}}}")).View);

        var (sold, lines) = Row(page, "Sales");
        Assert.Equal(["500.00", "500.00"], sold);
        Assert.Equal(["(200.00)", "-"], Row(page, "Rent").Cells);
        Assert.Equal(["300.00", "500.00"], Row(page, "Net profit (loss)").Cells);
        Assert.Contains("02/15/2026", await Get(lines[1]));
        Assert.Contains("Copy to budget", page);
    }
}
