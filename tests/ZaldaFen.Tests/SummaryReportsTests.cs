using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesInvoices;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.CustomFields;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.SubAccounts;

/// <summary>
/// The summary, statement and payslip reports as a user makes them from the Reports tab, in a
/// business holding invoices, receipts, payments, an expense claim, payslips and billable time.
/// </summary>
[Collection(nameof(Server))]
public class SummaryReportsTests(Server server)
{
    /// <summary>The documents of a business, their figures in the comments of the tests.</summary>
    sealed record Books(string Business, Customer Acme, Supplier Mill, BankOrCashAccount Bank, Employee Ann, SalesInvoice Inv1, SalesInvoice Inv2);

    /// <summary>
    /// Acme is invoiced 100 on 10 Jan (INV-1) and 250 on 10 Feb (INV-2, due 10 Feb) and pays 80 on
    /// 15 Feb, which settles INV-1 first. Mill invoices 300 on 5 Jan and is paid 120 on 20 Feb.
    /// The owner puts 5,000 into the bank on 2 Jan. Ann is paid 2 × 1,000 less 300 tax with a
    /// pension of 200 on 31 Jan, and 1,000 less 150 on 28 Feb. Bob claims 60 of travel on 3 Feb.
    /// Acme's billable time is 3 hours and 2 hours at 50 in February. INV-2's line is of the item
    /// Design; INV-1's Region is North and INV-2's South. The owner's 5,000 are capital
    /// contributions and 400 are drawn on 5 Mar. Bob is paid 50 on 2 Mar.
    /// </summary>
    async Task<Books> NewBooks()
    {
        var business = await server.NewBusiness();
        var sales = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Sales" };
        var stock = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Purchases" };
        var travel = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Travel" };
        var wages = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Wages" };
        var withheld = new BalanceSheetAccount { Key = Guid.NewGuid(), Name = "Tax withheld" };
        var acme = new Customer { Key = Guid.NewGuid(), Name = "Acme" };
        var mill = new Supplier { Key = Guid.NewGuid(), Name = "Mill" };
        var bank = new BankOrCashAccount { Key = Guid.NewGuid(), Name = "Bank" };
        var owner = new CapitalAccount { Key = Guid.NewGuid(), Name = "Owner" };
        var ann = new Employee { Key = Guid.NewGuid(), Name = "Ann" };
        var bob = new ExpenseClaimsPayer { Key = Guid.NewGuid(), Name = "Bob" };
        var salary = new PayslipEarningsItem { Key = Guid.NewGuid(), Name = "Salary", Account = wages.Key };
        var tax = new PayslipDeductionItem { Key = Guid.NewGuid(), Name = "Income tax", Account = withheld.Key };
        var pension = new PayslipContributionItem { Key = Guid.NewGuid(), Name = "Pension", ExpenseAccount = wages.Key, LiabilityAccount = withheld.Key };
        var design = new NonInventoryItem { Key = Guid.NewGuid(), Name = "Design" };
        // The custom field, placed on sales invoices, and the capital subaccounts are made on their Settings pages.
        await server.Save(new CustomFieldForm { FileID = business }, $"{{\"Name\":\"Region\",\"Placement\":[\"{TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(SalesInvoice))}\"]}}");
        await server.Save(new SubAccountForm { FileID = business }, "{\"Name\":\"Contributions\"}");
        await server.Save(new SubAccountForm { FileID = business }, "{\"Name\":\"Drawings\"}");
        var region = ApplicationData.Get(business).OfType<CustomField>().Single();
        var (contributions, drawings) = (ApplicationData.Get(business).OfType<SubAccount>().Single(x => x.Name == "Contributions"), ApplicationData.Get(business).OfType<SubAccount>().Single(x => x.Name == "Drawings"));
        SalesInvoice Invoice(string reference, DateTime date, decimal amount, string inRegion, Guid? item = null) =>
            new() { Key = Guid.NewGuid(), Customer = acme.Key, IssueDate = date, Reference = reference, Lines = [new() { Account = sales.Key, Item = item, SalesUnitPrice = amount }],
                CustomFields = new() { Strings = new() { [region.Key] = inRegion } } };
        var inv1 = Invoice("INV-1", new(2026, 1, 10), 100, "North");
        var inv2 = Invoice("INV-2", new(2026, 2, 10), 250, "South", design.Key);
        ApplicationData.Process(business, [sales, stock, travel, wages, withheld, acme, mill, bank, owner, ann, bob, salary, tax, pension, design, inv1, inv2,
            new Receipt { Key = Guid.NewGuid(), Date = new(2026, 1, 2), ReceivedIn = bank.Key, Lines = [new() { Account = AccountKeys.CapitalAccounts, CapitalAccount = owner.Key, CapitalSubaccount = contributions.Key, Amount = 5000 }] },
            new Payment { Key = Guid.NewGuid(), Date = new(2026, 3, 5), PaidFrom = bank.Key, Lines = [new() { Account = AccountKeys.CapitalAccounts, CapitalAccount = owner.Key, CapitalSubaccount = drawings.Key, Amount = 400 }] },
            new Receipt { Key = Guid.NewGuid(), Date = new(2026, 2, 15), ReceivedIn = bank.Key, Lines = [new() { Account = AccountKeys.AccountsReceivable, AccountsReceivableCustomer = acme.Key, Amount = 80 }] },
            new PurchaseInvoice { Key = Guid.NewGuid(), Supplier = mill.Key, IssueDate = new(2026, 1, 5), Reference = "PI-1", Lines = [new() { Account = stock.Key, PurchaseUnitPrice = 300 }] },
            new Payment { Key = Guid.NewGuid(), Date = new(2026, 2, 20), PaidFrom = bank.Key, Lines = [new() { Account = AccountKeys.AccountsPayable, AccountsPayableSupplier = mill.Key, Amount = 120 }] },
            new Payslip { Key = Guid.NewGuid(), Date = new(2026, 1, 31), employee = ann.Key, Earnings = [new() { Item = salary.Key, Units = 2, UnitPrice = 1000 }],
                Deductions = [new() { Item = tax.Key, DeductionAmount = 300 }], Contributions = [new() { Item = pension.Key, ContributionAmount = 200 }] },
            new Payslip { Key = Guid.NewGuid(), Date = new(2026, 2, 28), employee = ann.Key, Earnings = [new() { Item = salary.Key, UnitPrice = 1000 }], Deductions = [new() { Item = tax.Key, DeductionAmount = 150 }] },
            new Payment { Key = Guid.NewGuid(), Date = new(2026, 3, 2), PaidFrom = bank.Key, Lines = [new() { Account = AccountKeys.ExpenseClaims, ExpenseClaimsPayer = bob.Key, Amount = 50 }] },
            new ExpenseClaim { Key = Guid.NewGuid(), Date = new(2026, 2, 3), PaidBy = bob.Key, Lines = [new() { Account = travel.Key, Amount = 60 }] },
            new BillableTimeEntry { Key = Guid.NewGuid(), Date = new(2026, 2, 2), Customer = acme.Key, Hours = 3, HourlyRate = 50 },
            new BillableTimeEntry { Key = Guid.NewGuid(), Date = new(2026, 2, 9), Customer = acme.Key, Hours = 2, HourlyRate = 50 }]);
        return new(business, acme, mill, bank, ann, inv1, inv2);
    }

    static string Link(string page, string text) =>
        WebUtility.HtmlDecode(Regex.Match(page, $"<a href=\"([^\"]*)\"[^>]*>{Regex.Escape(text)}</a>").Groups[1].Value);

    /// <summary>
    /// Opens the report from the Reports tab, saves its options through the list's button (New
    /// Report, Set period or Set date) and gives the page the list's first View link opens.
    /// </summary>
    async Task<string> Report(string business, string name, string button, string json)
    {
        var tab = await server.Client.GetStringAsync(new Reports { FileID = business }.ToUrl());
        var list = Link(tab, Strings.GetPropertyValue(name));
        Assert.NotEmpty(list);
        var form = Link(await server.Client.GetStringAsync(list), button);
        Assert.NotEmpty(form);
        Assert.Equal(HttpStatusCode.OK, (await server.Client.GetAsync(form)).StatusCode);
        Assert.True((int)(await server.Client.PostAsync(form, new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }))).StatusCode < 400);
        var view = Link(await server.Client.GetStringAsync(list), "View");
        Assert.NotEmpty(view);
        var response = await server.Client.GetAsync(view);
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return await response.Content.ReadAsStringAsync();
    }

    /// <summary>The texts of the cells of each row of a page, tags and thousands separators dropped.</summary>
    static string[][] Rows(string page) => Regex.Matches(page, "<tr[^>]*>(.*?)</tr>", RegexOptions.Singleline)
        .Select(r => Regex.Matches(r.Groups[1].Value, "<t[dh][^>]*>(.*?)</t[dh]>", RegexOptions.Singleline)
            .Select(c => WebUtility.HtmlDecode(Regex.Replace(c.Groups[1].Value, "<[^>]*>", "")).Replace(",", "").Trim()).ToArray()).ToArray();

    /// <summary>The cells after the name of the row that starts with it (the last such row with last).</summary>
    static string[] Row(string page, string name, bool last = false) =>
        (last ? Rows(page).Last(x => x.Length > 0 && x[0] == name) : Rows(page).First(x => x.Length > 0 && x[0] == name))[1..];

    [Fact]
    public async Task CustomerSummaryShowsOpeningBalanceMovementsAndClosingBalance()
    {
        var books = await NewBooks();
        // The program drops its cached records every second (Program.cs's timer), so the report's two
        // reads of the ledger may see two copies of Acme and of the currency: they are one row.
        using var refreshing = new CancellationTokenSource();
        var refresh = Task.Run(() => { while (!refreshing.IsCancellationRequested) ApplicationData.Refresh(); });
        var page = await Report(books.Business, "CustomerSummary", Strings.NewReport, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        refreshing.Cancel();
        await refresh;
        Assert.Single(Rows(page), x => x.FirstOrDefault() == "Acme");
        // Opening 100 (INV-1), invoiced 250, received 80: 270 owed at the end.
        Assert.Equal(["100.00", "250.00", "-80.00", "270.00"], Row(page, "Acme").Select(x => x.Replace("(", "-").Replace(")", "")));
    }

    [Fact]
    public async Task SupplierSummaryShowsWhatIsOwedAtEachEnd()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "SupplierSummary", Strings.NewReport, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Equal(["300.00", "-120.00", "180.00"], Row(page, "Mill"));
    }

    [Fact]
    public async Task EmployeeSummaryTotalsOnePayslipsItems()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "EmployeeSummary", Strings.NewReport, $"{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"Employee\":\"{books.Ann.Key}\"}}");
        Assert.Equal(["2000.00"], Row(page, "Salary"));
        Assert.Equal(["1700.00"], Row(page, Strings.NetPay));
        Assert.Equal(["200.00"], Row(page, "Pension"));
    }

    [Fact]
    public async Task PayslipSummaryTotalsEachEmployeesPayslipsInThePeriod()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "PayslipSummary", Strings.NewReport, "{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-02-28\"}");
        // Gross 3,000, deductions 450, net 2,550, contributions 200.
        Assert.Equal(["3000.00", "450.00", "2550.00", "200.00"], Row(page, "Ann"));
    }

    [Fact]
    public async Task PayslipTotalsPerItemAndEmployeeGiveAColumnAPeriod()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "PayslipTotalsPerItemAndEmployee", Strings.NewReport,
            "{\"Description\":\"Payroll\",\"Periods\":[{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"ColumnName\":\"Jan\"},{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\",\"ColumnName\":\"Feb\"}]}");
        var rows = Rows(page);
        // Ann's rows under Salary, Income tax (shown as a deduction) and Pension, then the totals.
        Assert.Equal([["Ann", "2000.00", "1000.00"], ["Ann", "300.00", "150.00"], ["Ann", "200.00", "-"]], rows.Where(x => x.FirstOrDefault() == "Ann").ToArray());
        Assert.Equal(["1700.00", "850.00"], Row(page, Strings.NetPay));
    }

    [Fact]
    public async Task BankAccountSummaryShowsInflowsOutflowsAndCashAtEachEnd()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "BankAccountSummary", Strings.NewReport,
            $"{{\"BankAccount\":\"{books.Bank.Key}\",\"Periods\":[{{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}}]}}");
        Assert.Equal(["80.00"], Row(page, Strings.AccountsReceivable));
        Assert.Equal(["120.00"], Row(page, Strings.AccountsPayable, last: true));
        Assert.Equal(["5000.00"], Row(page, Strings.CashAtTheBeginningOfThePeriod));
        Assert.Equal(["4960.00"], Row(page, Strings.CashAtTheEndOfThePeriod));
        // The inflow opens the receipt's line, read positive as in the summary; the outflow the payment's.
        var cells = Regex.Matches(page, "<a href=\"([^\"]*bank-account-summary-transactions[^\"]*)\"[^>]*>(80\\.00|120\\.00)</a>").Select(x => WebUtility.HtmlDecode(x.Groups[1].Value)).ToArray();
        Assert.Equal(2, cells.Length);
        var inflow = Rows(await server.Client.GetStringAsync(cells[0]));
        Assert.Contains(inflow, x => x.Contains("Receipt") && x[^2..].SequenceEqual(["80", "80"]));
        Assert.DoesNotContain(inflow, x => x.Contains("Payment"));
        var outflow = Rows(await server.Client.GetStringAsync(cells[1]));
        Assert.Contains(outflow, x => x.Contains("Payment") && x[^2..].SequenceEqual(["120", "120"]));
        Assert.DoesNotContain(outflow, x => x.Contains("Receipt"));
    }

    [Fact]
    public async Task ReceiptsAndPaymentsSummaryShowsCashReceivedAndPaid()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "ReceiptsAndPaymentsSummary", Strings.NewReport,
            "{\"Periods\":[{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}]}");
        Assert.Equal(["80.00"], Row(page, Strings.AccountsReceivable));
        Assert.Equal(["120.00"], Row(page, Strings.AccountsPayable, last: true));
        Assert.Equal(["4960.00"], Row(page, Strings.CashAtTheEndOfThePeriod));
    }

    [Fact]
    public async Task ExpenseClaimsSummaryShowsWhatEachPayerIsOwed()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "ExpenseClaimsSummary", Strings.NewReport, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-03-31\"}");
        // Claimed 60 and paid 50: 10 still owed.
        Assert.Equal(["-", "60.00", "-50.00", "10.00", "10.00"], Row(page, "Bob"));
    }

    [Fact]
    public async Task BillableTimeSummaryTotalsHoursAndAmountByCustomer()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "BillableTimeSummary", Strings.NewReport, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Equal(["5", "250.00"], Row(page, "Acme"));
    }

    [Fact]
    public async Task CustomerStatementOfTransactionsRunsFromTheOpeningBalance()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "CustomerStatementsTransactions", Strings.SetPeriod, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Contains("Acme", page);
        foreach (var amount in new[] { "100.00", "250.00", "80.00", "270.00" })
            Assert.Contains(amount, page.Replace(",", ""));
    }

    [Fact]
    public async Task SupplierStatementOfTransactionsRunsFromTheOpeningBalance()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "SupplierStatementsTransactions", Strings.SetPeriod, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Contains("Mill", page);
        foreach (var amount in new[] { "300.00", "120.00", "180.00" })
            Assert.Contains(amount, page.Replace(",", ""));
    }

    // A journal entry of 40 from accounts payable to accounts receivable names no customer or
    // supplier: both lists still show Acme and Mill.
    [Fact]
    public async Task StatementsOfTransactionsListWithALineOfNoCustomerOrSupplier()
    {
        var books = await NewBooks();
        ApplicationData.Process(books.Business, new JournalEntry { Key = Guid.NewGuid(), Date = new(2026, 2, 12), Lines = [new() { Account = AccountKeys.AccountsReceivable, Debit = 40 }, new() { Account = AccountKeys.AccountsPayable, Credit = 40 }] });
        Assert.Contains("Acme", await Report(books.Business, "CustomerStatementsTransactions", Strings.SetPeriod, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}"));
        Assert.Contains("Mill", await Report(books.Business, "SupplierStatementsTransactions", Strings.SetPeriod, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}"));
    }

    [Fact]
    public async Task CustomerStatementOfUnpaidInvoicesAgesWhatIsLeftOfEachInvoice()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "CustomerStatementsUnpaidInvoices", Strings.SetDate, "{\"Date\":\"2026-03-31\"}");
        // INV-1 has 20 left, due 80 days before; INV-2 all 250, due 49 days before.
        Assert.Contains("INV-1", page);
        Assert.Contains("INV-2", page);
        Assert.Matches($"{Regex.Escape(Strings._31_60_days_overdue)}.*?250\\.00", page);
        Assert.Matches($"{Regex.Escape(Strings._61_90_days_overdue)}.*?20\\.00", page);
    }

    [Fact]
    public async Task SupplierStatementOfUnpaidInvoicesShowsWhatIsLeftToPay()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "SupplierStatementsUnpaidInvoices", Strings.SetDate, "{\"Date\":\"2026-03-31\"}");
        Assert.Contains("PI-1", page);
        Assert.Contains("180.00", page);
    }

    [Fact]
    public async Task CapitalAccountsSummaryShowsEachSubaccountsMovements()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "CapitalAccountsSummary", Strings.NewReport,
            "{\"Title\":\"Owners\",\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-03-31\",\"ReverseSigns\":true}");
        // Opening nothing, 5,000 contributed, 400 drawn: 4,600 at the end.
        Assert.Equal(["-", "5000.00", "(400.00)", "4600.00"], Row(page, "Owner"));
        Assert.Contains(">Drawings<", page);
        // A receipt line's subaccount offers the capital subaccounts and no other records.
        var receipt = WebUtility.HtmlDecode(await server.Client.GetStringAsync(new ReceiptForm { FileID = books.Business }.ToUrl()));
        Assert.Equal(["", "Contributions", "Drawings"], Regex.Matches(Regex.Match(receipt, "<select v-model=\"line.CapitalSubaccount\">(.*?)</select>").Groups[1].Value, ">([^<]*)</option>").Select(x => x.Groups[1].Value));
    }

    [Fact]
    public async Task SalesInvoiceTotalsByItemGiveWhatEachItemSoldForAPeriod()
    {
        var books = await NewBooks();
        var page = await Report(books.Business, "SalesInvoiceTotalsByItem", Strings.NewReport,
            "{\"Description\":\"Items\",\"Periods\":[{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"},{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\"}]}");
        Assert.Equal(["250.00", "-"], Row(page, "Design"));
    }

    [Fact]
    public async Task SalesInvoiceTotalsByCustomFieldGiveTheInvoicesOfEachValue()
    {
        var books = await NewBooks();
        var field = ApplicationData.Get(books.Business).OfType<CustomField>().Single();
        // The field is a box of the invoice form; an invoice saved with the box left empty counts in no row.
        var form = new SalesInvoiceForm { FileID = books.Business };
        Assert.Contains($"v-model=\"model.CustomFields.Strings['{field.Key}']\"", WebUtility.HtmlDecode(await server.Client.GetStringAsync(form.ToUrl())));
        await server.Save(form, $"{{\"Customer\":\"{books.Acme.Key}\",\"IssueDate\":\"2026-01-20\",\"Lines\":[{{\"SalesUnitPrice\":40}}],\"CustomFields\":{{\"Strings\":{{\"{field.Key}\":\"\"}}}}}}");
        var page = await Report(books.Business, "SalesInvoiceTotalsByCustomField", Strings.NewReport,
            $"{{\"Name\":\"Regions\",\"CustomField\":\"{field.Key}\",\"Periods\":[{{\"FromDate\":\"2026-01-01\",\"ToDate\":\"2026-01-31\",\"ColumnName\":\"Jan\"}},{{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\",\"ColumnName\":\"Feb\"}}]}}");
        Assert.Equal(["100.00", "-"], Row(page, "North"));
        Assert.Equal(["-", "250.00"], Row(page, "South"));
        Assert.DoesNotContain(Rows(page), x => x.Contains("40.00") || x.Contains("140.00"));
        // A cell opens the invoices it adds up.
        var south = Regex.Match(page, "<tr>(?:(?!</tr>).)*>South<(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value;
        Assert.Contains("INV-2", await server.Client.GetStringAsync(Link(south, "250.00")));
    }

    /// <summary>A business whose customer Zed holds an invoice of each amount, issued and due on each date.</summary>
    async Task<string> Invoiced(params (string Date, decimal Amount)[] invoices)
    {
        var business = await server.NewBusiness();
        var sales = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Sales" };
        var zed = new Customer { Key = Guid.NewGuid(), Name = "Zed" };
        ApplicationData.Process(business, [sales, zed, .. invoices.Select(x => new SalesInvoice { Key = Guid.NewGuid(), Customer = zed.Key, IssueDate = DateTime.Parse(x.Date),
            Reference = "Z" + x.Amount, Lines = [new() { Account = sales.Key, SalesUnitPrice = x.Amount }] })]);
        return business;
    }

    // A period holds both its first and its last day; what came before its first day is the opening balance.
    [Fact]
    public async Task APeriodRunsFromItsFirstToItsLastDayBothIncluded()
    {
        var business = await Invoiced(("2026-01-31", 5), ("2026-02-01", 10), ("2026-02-28", 20), ("2026-03-01", 40));
        var page = await Report(business, "CustomerSummary", Strings.NewReport, "{\"FromDate\":\"2026-02-01\",\"ToDate\":\"2026-02-28\"}");
        Assert.Equal(["5.00", "30.00", "35.00"], Row(page, "Zed"));
    }

    // An invoice is current until its due date is past; then 1-30, 31-60, 61-90 and over 90 days overdue.
    [Fact]
    public async Task UnpaidInvoicesAreAgedByTheDaysSinceTheyFellDue()
    {
        var business = await Invoiced(("2026-06-30", 1), ("2026-05-31", 2), ("2026-05-30", 4), ("2026-04-01", 8), ("2026-03-31", 16));
        var page = await Report(business, "CustomerStatementsUnpaidInvoices", Strings.SetDate, "{\"Date\":\"2026-06-30\"}");
        foreach (var (bucket, amount) in new[] { (Strings.Current, "1.00"), (Strings._1_30_days_overdue, "2.00"), (Strings._31_60_days_overdue, "4.00"),
            (Strings._61_90_days_overdue, "8.00"), (Strings._90plus_days_overdue, "16.00"), (Strings.Total, "31.00") })
            Assert.Contains(amount, Rows(page).First(x => x.Contains(bucket)));
    }
}
