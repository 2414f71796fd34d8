/*
 * Drives payroll, asset, investment, capital and project records through the web client as a user
 * would, each test in a fresh business with one bank or cash account. Save posts each record as
 * JSON to its form's URL and asserts a status under 400. Pay and Receive build one-line payments
 * and receipts on that bank account. Results are read back by Single from the stored data, or by
 * Row, which pulls one table row out of a list page so that its amounts can be matched in the
 * row's HTML.
 */
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Master;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.AmortizationEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.CapitalAccounts;
using ZaldaFen.HttpHandlers.Businesses.Business.DepreciationEntries;
using ZaldaFen.HttpHandlers.Businesses.Business.Employees;
using ZaldaFen.HttpHandlers.Businesses.Business.FixedAssets;
using ZaldaFen.HttpHandlers.Businesses.Business.IntangibleAssets;
using ZaldaFen.HttpHandlers.Businesses.Business.InvestmentRevaluations;
using ZaldaFen.HttpHandlers.Businesses.Business.Investments;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Payslips;
using ZaldaFen.HttpHandlers.Businesses.Business.Projects;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipContributionItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipDeductionItems;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.PayslipItems.PayslipEarningsItems;

/// <summary>Payroll, fixed and intangible assets, investments, capital accounts and projects as a user works them, in one business each.</summary>
[Collection(nameof(Server))]
public class PayrollAssetsTests(Server server)
{
    /// <summary>
    /// Each test gets its own business and a bank account to pay from and receive into.
    /// </summary>
    async Task<(string Business, BankOrCashAccount Bank)> NewBusiness()
    {
        var business = await server.NewBusiness();
        var bank = new BankOrCashAccount { Key = Guid.NewGuid(), Name = "Bank" };
        ApplicationData.Process(business, bank);
        return (business, bank);
    }

    /// <summary>
    /// Sends the JSON in the Json form field; a status of 400 or more fails the test at the step
    /// that was rejected.
    /// </summary>
    async Task Save(Form form, string json) =>
        Assert.True((int)(await server.Client.PostAsync(form.ToUrl(), new FormUrlEncodedContent(new Dictionary<string, string> { ["Json"] = json }))).StatusCode < 400);

    /// <summary>
    /// Fails unless exactly one record of the type is stored, so it only suits a type the test has
    /// added once.
    /// </summary>
    static T Single<T>(string business) => Assert.Single(ApplicationData.Get(business).OfType<T>());

    /// <summary>The row of a list that holds that name.</summary>
    async Task<string> Row(BusinessTemplate page, string name) =>
        Regex.Match(await server.Client.GetStringAsync(page.ToUrl()), $@"<tr>(?:(?!</tr>).)*>{Regex.Escape(name)}<(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value;

    /// <summary>
    /// The extra text goes into the line's JSON object after Amount, so it must begin with a comma;
    /// the empty default adds nothing.
    /// </summary>
    Task Pay(string business, BankOrCashAccount bank, string date, Guid account, decimal amount, string line = "") =>
        Save(new PaymentForm { FileID = business }, $"{{\"Date\":\"{date}\",\"PaidFrom\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{account}\",\"Amount\":{amount}{line}}}]}}");

    /// <summary>
    /// The same shape as Pay, with the money received into the bank account.
    /// </summary>
    Task Receive(string business, BankOrCashAccount bank, string date, Guid account, decimal amount, string line = "") =>
        Save(new ReceiptForm { FileID = business }, $"{{\"Date\":\"{date}\",\"ReceivedIn\":\"{bank.Key}\",\"Lines\":[{{\"Account\":\"{account}\",\"Amount\":{amount}{line}}}]}}");

    [Fact]
    public async Task APayslipOfDefinedItemsCreditsTheEmployeeWhatHeIsOwed()
    {
        var (business, _) = await NewBusiness();
        var wages = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Wages" };
        var withheld = new BalanceSheetAccount { Key = Guid.NewGuid(), Name = "Tax withheld" };
        ApplicationData.Process(business, [wages, withheld]);
        // The business's start page must link each of these tabs; the check is on the path
        // followed by a query mark, so a longer path with the same ending does not pass.
        var tabs = await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl());
        foreach (var tab in new[] { "employees", "payslips", "investments", "fixed-assets", "depreciation-entries", "intangible-assets", "amortization-entries", "capital-accounts", "special-accounts", "projects" })
            Assert.Contains($"/{tab}?", tabs);
        var items = await server.Client.GetStringAsync(new PayslipItems { FileID = business }.ToUrl());
        Assert.Contains("/payslip-earnings-items?", items);
        // The earnings item posts to Wages, the deduction to Tax withheld, and the employer
        // contribution takes Wages as its expense and Tax withheld as its liability.
        await Save(new PayslipEarningsItemForm { FileID = business }, $"{{\"Name\":\"Salary\",\"Account\":\"{wages.Key}\"}}");
        await Save(new PayslipDeductionItemForm { FileID = business }, $"{{\"Name\":\"Income tax\",\"Account\":\"{withheld.Key}\"}}");
        await Save(new PayslipEmployerContributionItemForm { FileID = business }, $"{{\"Name\":\"Pension\",\"ExpenseAccount\":\"{wages.Key}\",\"LiabilityAccount\":\"{withheld.Key}\"}}");
        Assert.Contains(">Income tax<", await server.Client.GetStringAsync(new PayslipDeductionItems { FileID = business }.ToUrl()));
        await Save(new EmployeeForm { FileID = business }, "{\"Name\":\"Ann Lee\"}");
        var employee = Single<Employee>(business);
        // The payslip form must offer the employee and the earnings item saved above.
        var form = await server.Client.GetStringAsync(new PayslipForm { FileID = business }.ToUrl());
        Assert.Contains(">Ann Lee<", form);
        Assert.Contains(">Salary<", form);

        // Earnings of 2 × 1,000 = 2,000 less the deduction of 300 leave 1,700 owed; the
        // contribution of 200 does not lower that figure, as the 1,700 checks show. The employee
        // key is lower case, as on the Payslip model.
        await Save(new PayslipForm { FileID = business }, $"{{\"Date\":\"2026-01-31\",\"Reference\":\"PS-1\",\"employee\":\"{employee.Key}\","
            + $"\"Earnings\":[{{\"Item\":\"{Single<PayslipEarningsItem>(business).Key}\",\"Units\":2,\"UnitPrice\":1000}}],"
            + $"\"Deductions\":[{{\"Item\":\"{Single<PayslipDeductionItem>(business).Key}\",\"DeductionAmount\":300}}],"
            + $"\"Contributions\":[{{\"Item\":\"{Single<PayslipContributionItem>(business).Key}\",\"ContributionAmount\":200}}]}}");

        // The comma is optional in the pattern, so the check holds whether or not amounts are
        // grouped.
        Assert.Matches(">1,?700\\.00<", await Row(new Payslips { FileID = business }, "PS-1"));
        var row = await Row(new Employees { FileID = business }, "Ann Lee");
        Assert.Matches(">1,?700\\.00<", row);
        // The employee's row links to their transactions; the link is HTML-decoded, fetched, and
        // must list the payslip.
        Assert.Contains("PS-1", await server.Client.GetStringAsync(System.Net.WebUtility.HtmlDecode(Regex.Match(row, "href=\"([^\"]*employee-transactions[^\"]*)\"").Groups[1].Value)));
    }

    [Fact]
    public async Task PayingAnEmployeeFromWhatTheyAreOwedReducesIt()
    {
        var (business, bank) = await NewBusiness();
        var wages = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Wages" };
        var salary = new PayslipEarningsItem { Key = Guid.NewGuid(), Name = "Salary", Account = wages.Key };
        var employee = new Employee { Key = Guid.NewGuid(), Name = "Ann Lee" };
        // One earnings line at a unit price of 1,000 with no Units given; the row then shows 1,000
        // owed.
        ApplicationData.Process(business, [wages, salary, employee, new Payslip { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 31), employee = employee.Key, Earnings = [new() { Item = salary.Key, UnitPrice = 1000 }] }]);
        var toPay = new EmployeesAmountToPay { FileID = business };
        // The Employees tab links it while someone is owed.
        Assert.Contains("/employees-amount-to-pay?", await server.Client.GetStringAsync(new Employees { FileID = business }.ToUrl()));
        // This list prints the amount without decimals.
        Assert.Contains(">1,000<", await Row(toPay, "Ann Lee"));
        // Its New payment starts with a line on the employee clearing account, on which the user names the employee.
        var page = await server.Client.GetStringAsync(toPay.ToUrl());
        var form = System.Net.WebUtility.HtmlDecode(Regex.Match(page, "href=\"(/payment-form[^\"]*)\"").Groups[1].Value);
        Assert.Contains(AccountKeys.EmployeeClearingAccount.ToString(), await server.Client.GetStringAsync(form));
        // A payment of 400 on the clearing account that names the employee reduces what she is
        // owed.
        await Pay(business, bank, "2026-02-05", AccountKeys.EmployeeClearingAccount, 400, $",\"Employee\":\"{employee.Key}\"");
        // A receipt on the clearing account that names no employee is owed to no one.
        await Receive(business, bank, "2026-02-06", AccountKeys.EmployeeClearingAccount, 50);
        // 1,000 − 400 = 600; the receipt of 50 that names no employee leaves the figure unchanged.
        Assert.Contains(">600<", await Row(toPay, "Ann Lee"));
    }

    [Fact]
    public async Task AFixedAssetIsBoughtDepreciatedAndDisposedOfWithItsGainPosted()
    {
        var (business, bank) = await NewBusiness();
        await Save(new FixedAssetForm { FileID = business }, "{\"Name\":\"Van\",\"Code\":\"FA1\"}");
        var van = Single<FixedAsset>(business);
        Assert.Contains(">FA1 - Van<", await server.Client.GetStringAsync(new PaymentForm { FileID = business }.ToUrl()));
        // Paying 1,000 to the fixed assets account with the van named gives the van its cost.
        await Pay(business, bank, "2026-01-05", AccountKeys.FixedAssets, 1000, $",\"FixedAsset\":\"{van.Key}\"");
        // Depreciation of 300 brings its book value to 1,000 − 300 = 700, shown on the entry's row
        // and the van's row.
        await Save(new DepreciationEntryForm { FileID = business }, $"{{\"Date\":\"2026-06-30\",\"Reference\":\"D1\",\"Lines\":[{{\"FixedAsset\":\"{van.Key}\",\"Amount\":300}}]}}");
        Assert.Matches(">300\\.00<", await Row(new DepreciationEntries { FileID = business }, "D1"));
        Assert.Matches(">700\\.00<", await Row(new FixedAssets { FileID = business }, "FA1 - Van"));

        // 800 received for the van on its disposal date, against a book value of 700.
        await Receive(business, bank, "2026-07-01", AccountKeys.FixedAssets, 800, $",\"FixedAsset\":\"{van.Key}\"");
        // Saving with the van's Key edits the van rather than adding a second one, so Single still
        // finds exactly one.
        await Save(new FixedAssetForm { FileID = business, Key = van.Key }, "{\"Name\":\"Van\",\"Code\":\"FA1\",\"DisposedFixedAsset\":true,\"DisposalDate\":\"2026-07-01\"}");

        Assert.True(Single<FixedAsset>(business).DisposedFixedAsset);
        var row = await Row(new FixedAssets { FileID = business }, "FA1 - Van");
        // After disposal the row shows 800 − 700 = 100 and no longer the book value of 700.
        Assert.Matches(">100\\.00<", row);
        Assert.DoesNotMatch(">700\\.00<", row);
    }

    [Fact]
    public async Task AnIntangibleAssetIsAmortizedByAnAmortizationEntry()
    {
        var (business, bank) = await NewBusiness();
        await Save(new IntangibleAssetForm { FileID = business }, "{\"Name\":\"Patent\"}");
        var patent = Single<IntangibleAsset>(business);
        // The patent's cost is 600.
        await Pay(business, bank, "2026-01-05", AccountKeys.IntangibleAssets, 600, $",\"IntangibleAsset\":\"{patent.Key}\"");

        // An amortization of 120 in a one-line entry.
        await Save(new AmortizationEntryForm { FileID = business }, $"{{\"Date\":\"2026-12-31\",\"Description\":\"Patent 2026\",\"Lines\":[{{\"IntangibleAsset\":\"{patent.Key}\",\"Amount\":120}}]}}");

        var entry = await Row(new AmortizationEntries { FileID = business }, "Patent 2026");
        Assert.Matches(">120\\.00<", entry);
        // The entry's row links to its view; the link is HTML-decoded before it is fetched.
        var view = await server.Client.GetStringAsync(System.Net.WebUtility.HtmlDecode(Regex.Match(entry, @"href=""(/amortization-entry-view[^""]*)""").Groups[1].Value));
        // The view shows one line per asset and a total, both 120 here.
        Assert.Matches(">Patent</td><td[^>]*>120\\.00<", view);
        Assert.Matches(">Total</td><td[^>]*>120\\.00<", view);
        // 600 − 120 = 480 left on the patent.
        Assert.Matches(">480\\.00<", await Row(new IntangibleAssets { FileID = business }, "Patent"));
    }

    [Fact]
    public async Task AnInvestmentPartlySoldShowsItsRealizedGainAndARevaluationItsUnrealizedOne()
    {
        var (business, bank) = await NewBusiness();
        await Save(new InvestmentForm { FileID = business }, "{\"Name\":\"Shares\"}");
        var shares = Single<Investment>(business);
        // Ten shares bought for 1,000, so 100 each.
        await Pay(business, bank, "2026-01-05", AccountKeys.Investments, 1000, $",\"Investment\":\"{shares.Key}\",\"Qty\":10");
        // Four sold for 700 against a cost of 4 × 100 = 400.
        await Receive(business, bank, "2026-03-05", AccountKeys.Investments, 700, $",\"Investment\":\"{shares.Key}\",\"Qty\":4");

        var row = await Row(new Investments { FileID = business }, "Shares");
        // 700 − 400 = 300 realized gain, and the 6 shares left are held at 6 × 100 = 600.
        Assert.Matches(">300\\.00<", row);
        Assert.Matches(">600\\.00<", row);

        // An unrealized gain of 250 on the same shares, which must appear on the revaluation's row
        // and on the investment's row.
        await Save(new InvestmentRevaluationForm { FileID = business }, $"{{\"Date\":\"2026-12-31\",\"Description\":\"Year end\",\"Lines\":[{{\"Investment\":\"{shares.Key}\",\"UnrealizedGains\":250}}]}}");
        Assert.Matches(">250\\.00<", await Row(new InvestmentRevaluations { FileID = business }, "Year end"));
        Assert.Matches(">250\\.00<", await Row(new Investments { FileID = business }, "Shares"));
    }

    [Fact]
    public async Task ACapitalAccountReceivesItsShare()
    {
        var (business, bank) = await NewBusiness();
        await Save(new CapitalAccountForm { FileID = business }, "{\"Name\":\"Owner\"}");

        // 5,000 received to the capital accounts account with the owner's account named.
        await Receive(business, bank, "2026-01-02", AccountKeys.CapitalAccounts, 5000, $",\"CapitalAccount\":\"{Single<CapitalAccount>(business).Key}\"");

        Assert.Matches(">5,?000\\.00<", await Row(new CapitalAccounts { FileID = business }, "Owner"));
    }

    [Fact]
    public async Task AProjectCollectsIncomeAndIncurredCosts()
    {
        var (business, bank) = await NewBusiness();
        var fees = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Fees" };
        ApplicationData.Process(business, fees);
        await Save(new ProjectForm { FileID = business }, "{\"Name\":\"Bridge\"}");
        var project = Single<Project>(business);

        // Income of 900 and a cost of 400, both on the Fees account and both naming the project.
        await Receive(business, bank, "2026-01-03", fees.Key, 900, $",\"Project\":\"{project.Key}\"");
        await Pay(business, bank, "2026-01-04", fees.Key, 400, $",\"Project\":\"{project.Key}\"");

        var row = await Row(new Projects { FileID = business }, "Bridge");
        Assert.Matches(">900\\.00<", row);
        Assert.Matches(">400\\.00<", row);
        // The row shows the income, the cost and the 900 − 400 = 500 between them.
        Assert.Matches(">500\\.00<", row);
    }
}
