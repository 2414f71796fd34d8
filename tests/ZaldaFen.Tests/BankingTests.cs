/*
 * End-to-end tests of the banking features, run through the shared test server's HTTP client
 * against a fresh business per test. Each test seeds records straight into the stored data with
 * ApplicationData.Process and then drives the real pages, either by posting a form's JSON model or
 * by posting raw form fields. It then checks both the stored records and the rendered HTML, which
 * is scraped with regular expressions. The helpers below wrap posting, reading stored records and
 * making bank accounts so each test only states its scenario.
 */
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses;
using ZaldaFen.HttpHandlers.Businesses.Business;
using ZaldaFen.HttpHandlers.Businesses.Business.BankAndCashAccounts;
using ZaldaFen.HttpHandlers.Businesses.Business.BankReconciliations;
using ZaldaFen.HttpHandlers.Businesses.Business.ExpenseClaims;
using ZaldaFen.HttpHandlers.Businesses.Business.InterAccountTransfers;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using ZaldaFen.HttpHandlers.Businesses.Business.Receipts;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.PaymentRules;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.BankRules.ReceiptRules;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings.Currencies.ExchangeRates;

/// <summary>
/// Tests in this xUnit collection share one Server fixture instance, so they all use the same
/// client and in-memory store and stay apart only through their separate business IDs.
/// </summary>
[Collection(nameof(Server))]
public class BankingTests(Server server)
{
    /// <summary>
    /// The returned string is the business identifier that every page object below takes as its
    /// FileID.
    /// </summary>
    Task<string> NewBusiness() => server.NewBusiness();

    /// <summary>
    /// The page object builds its own URL, and the fields are sent URL-encoded, as a browser form
    /// post would send them.
    /// </summary>
    Task<HttpResponseMessage> Post(BusinessTemplate page, Dictionary<string, string> form) => server.Client.PostAsync(page.ToUrl(), new FormUrlEncodedContent(form));

    /// <summary>
    /// Form pages receive their whole model as one JSON string in a single field named Json.
    /// </summary>
    Task<HttpResponseMessage> Save(Form form, string json) => Post(form, new() { ["Json"] = json });

    /// <summary>
    /// Reads what the store actually holds, so assertions check persisted records rather than the
    /// page's reply.
    /// </summary>
    static T[] All<T>(string business) => ApplicationData.Get(business).OfType<T>();

    /// <summary>
    /// The default name "Current account" is the text the balance-row and select assertions look
    /// for; the currency is left unset unless a test passes one.
    /// </summary>
    static BankOrCashAccount Bank(string business, string name = "Current account", Guid? currency = null)
    {
        var bank = new BankOrCashAccount { Key = Guid.NewGuid(), Name = name, Currency = currency };
        ApplicationData.Process(business, bank);
        return bank;
    }

    /// <summary>The balance the bank and cash accounts tab shows on the row of that account.</summary>
    async Task<string> BalanceRow(string business, string account) =>
        Regex.Match(await server.Client.GetStringAsync(new BankAndCashAccounts { FileID = business }.ToUrl()), $@"<tr>(?:(?!</tr>).)*>{account}<(?:(?!</tr>).)*</tr>", RegexOptions.Singleline).Value;

    [Fact]
    public async Task ABankAccountIsCreatedAndListedOnItsTab()
    {
        var business = await NewBusiness();
        // The business's start page must link to the bank and cash accounts tab.
        Assert.Contains("/bank-and-cash-accounts?", await server.Client.GetStringAsync(new TwoAccountsInit { FileID = business }.ToUrl()));
        var list = new BankAndCashAccounts { FileID = business }.ToUrl();
        Assert.Contains("/bank-or-cash-account-form?", await server.Client.GetStringAsync(list));

        // Referrer is set to the list page, so a successful save is expected to redirect back
        // there.
        var created = await Save(new BankOrCashAccountForm { FileID = business, Referrer = list }, "{\"Name\":\"Current account\",\"Code\":\"B1\"}");

        Assert.Equal(list, created.Headers.Location?.ToString());
        Assert.Equal("Current account", Assert.Single(All<BankOrCashAccount>(business)).Name);
        // The row is found by "B1 - Current account", the code and name as the tab shows them;
        // with no transactions the balance is 0.00.
        Assert.Contains(">0.00<", await BalanceRow(business, "B1 - Current account"));
    }

    [Fact]
    public async Task AReceiptAgainstACustomersInvoiceMarksItPaidAndRaisesTheBankBalance()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        var customer = new Customer { Key = Guid.NewGuid(), Name = "Brown & Co" };
        var sales = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Sales" };
        // The invoice has one line priced 150, and the receipt below is expected to carry exactly
        // that amount.
        var invoice = new SalesInvoice { Key = Guid.NewGuid(), IssueDate = new DateTime(2024, 3, 1), Customer = customer.Key, Lines = [new() { Account = sales.Key, SalesUnitPrice = 150 }] };
        ApplicationData.Process(business, [customer, sales, invoice]);

        // Received from the invoice: the form comes filled with the invoice's balance.
        var form = new ReceiptForm { FileID = business, Source = invoice.Key, BankAccount = bank.Key, Date = new DateTime(2024, 3, 10) };
        // The form page embeds its model as a quoted JSON string passed to JSON.parse; the regex
        // captures that literal, escaped quotes included, and deserializing it as a string yields
        // the model JSON itself.
        var json = System.Text.Json.JsonSerializer.Deserialize<string>(Regex.Match(await server.Client.GetStringAsync(form.ToUrl()), @"JSON\.parse\((""(?:[^""\\]|\\.)*"")\)").Groups[1].Value);
        Assert.Contains(invoice.Key.ToString(), json);
        // Posting the prefilled model unchanged is what records the receipt for the invoice's
        // balance.
        await Save(form, json);

        var receipt = Assert.Single(All<Receipt>(business));
        Assert.Equal((bank.Key, customer.Key, 150m), (receipt.ReceivedIn, receipt.Customer, Assert.Single(receipt.Lines).Amount));
        // After matching, the receivable entries tied to this invoice are the invoice's 150 and
        // the receipt's opposite 150, so their sum of 0 means nothing is still owed.
        var owed = new GeneralLedger(business).AutomaticallyMatchSalesInvoices().Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.SalesInvoice?.Key == invoice.Key);
        Assert.Equal(0, owed.Sum(x => x.AccountAmount));
        Assert.Contains(">150.00<", await BalanceRow(business, "Current account"));
        var view = await server.Client.GetStringAsync(new ReceiptView { FileID = business, Key = receipt.Key }.ToUrl());
        // The customer's name is HTML-encoded on the page, so the ampersand shows up as &amp;.
        Assert.Contains("Brown &amp; Co", view);
        Assert.Contains("150.00", view);
    }

    [Fact]
    public async Task APaymentToASupplierLowersTheBankBalance()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        var supplier = new Supplier { Key = Guid.NewGuid(), Name = "Paper Mill" };
        // A 100 receipt is seeded first so the 40 payment leaves a visible balance of 60 instead
        // of going negative.
        ApplicationData.Process(business, [supplier, new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), ReceivedIn = bank.Key, Lines = [new() { Amount = 100 }] }]);

        await Save(new PaymentForm { FileID = business },
            $"{{\"Date\":\"2024-03-05\",\"PaidFrom\":\"{bank.Key}\",\"Payee\":\"Supplier\",\"Supplier\":\"{supplier.Key}\",\"Lines\":[{{\"Account\":\"{AccountKeys.AccountsPayable}\",\"Amount\":40}}]}}");

        var payment = Assert.Single(All<Payment>(business));
        Assert.Contains(">60.00<", await BalanceRow(business, "Current account"));
        // Exactly one ledger entry must land in accounts payable, and it must carry the 40 and the
        // supplier's key.
        var payable = Assert.Single(new GeneralLedger(business), x => x.GeneralLedgerAccount.IsAccountsPayable);
        Assert.Equal((40m, supplier.Key), (payable.AccountAmount, payable.Supplier.Key));
        Assert.Contains("Paper Mill", await server.Client.GetStringAsync(new PaymentView { FileID = business, Key = payment.Key }.ToUrl()));
        Assert.Contains("Paper Mill", await server.Client.GetStringAsync(new Payments { FileID = business }.ToUrl()));
    }

    [Fact]
    public async Task ATransferMovesTheAmountBetweenTwoAccounts()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        var cash = Bank(business, "Petty cash");

        // Only CreditAmount is given, so the same 75 leaves the current account and arrives in
        // petty cash.
        await Save(new InterAccountTransferForm { FileID = business },
            $"{{\"Date\":\"2024-03-05\",\"Reference\":\"T1\",\"PaidFrom\":\"{bank.Key}\",\"CreditAmount\":75,\"ReceivedIn\":\"{cash.Key}\"}}");

        // Neither account had any prior balance, so the two rows show exactly minus and plus the
        // transfer.
        Assert.Contains(">-75.00<", await BalanceRow(business, "Current account"));
        Assert.Contains(">75.00<", await BalanceRow(business, "Petty cash"));
        Assert.Contains("T1", await server.Client.GetStringAsync(new InterAccountTransfers { FileID = business }.ToUrl()));
    }

    /// <summary>The texts of the options of the form's select bound to that field.</summary>
    static string[] Options(string form, string field) =>
        Regex.Matches(Regex.Match(form, $"v-model=\"model.{field}\">(.*?)</select>").Groups[1].Value, ">([^<]*)</option>").Select(x => x.Groups[1].Value).ToArray();

    /// <summary>A select offers only what its field can hold: a bank or cash account, who paid a claim, the chart's groups.</summary>
    [Fact]
    public async Task EachSelectOffersTheRecordsItsFieldCanHold()
    {
        // The seeded customer must not appear in any select below, while the employee should
        // appear only as a claim payer.
        var business = await NewBusiness();
        Bank(business);
        ApplicationData.Process(business, [new Customer { Key = Guid.NewGuid(), Name = "Acme Ltd" }, new Employee { Key = Guid.NewGuid(), Name = "Jane Doe" },
            new BalanceSheetGroup { Key = Guid.NewGuid(), Name = "Current assets", Group = ChartOfAccountGroups.Assets }]);
        var transfer = await server.Client.GetStringAsync(new InterAccountTransferForm { FileID = business }.ToUrl());
        // The leading empty text is the select's blank choice; only the single bank account
        // follows it.
        Assert.Equal(["", "Current account"], Options(transfer, "PaidFrom"));
        Assert.Equal(["", "Current account"], Options(transfer, "ReceivedIn"));
        Assert.Equal(["", "Current account"], Options(await server.Client.GetStringAsync(new ReceiptRuleForm { FileID = business }.ToUrl()), "IfBankAccountIs"));
        Assert.Equal(["", "Jane Doe"], Options(await server.Client.GetStringAsync(new ExpenseClaimForm { FileID = business }.ToUrl()), "PaidBy"));
        var summary = await server.Client.GetStringAsync(new ZaldaFen.HttpHandlers.Businesses.Business.Summary.BusinessSummaryView { FileID = business }.ToUrl());
        // The summary view links to its settings form; the href's &amp; is turned back into & so
        // the query string works when fetched.
        var groups = Options(await server.Client.GetStringAsync(Regex.Match(summary, "href=\"(/business-summary-form[^\"]*)\"").Groups[1].Value.Replace("&amp;", "&")), "GroupsToCollapse");
        // The added balance sheet group is listed right after Assets, the chart group it belongs
        // to, and is followed by the other top-level groups.
        Assert.Equal(["Assets", "Current assets", "Liabilities", "Equity"], groups);
    }

    [Fact]
    public async Task UncategorizedAndPendingPaymentsAreListedAndGetAnAccountAndTaxCodeInOneStep()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        var office = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Office costs" };
        var tax = new TaxCode { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TaxRate.CustomRate, Rate = 10 };
        // Each payment has a 22 line with no account set, which is what puts it on the
        // uncategorized list.
        Payment Uncategorized(string description) => new() { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), PaidFrom = bank.Key, Description = description, Lines = [new() { Amount = 22 }] };
        var (stationery, toner) = (Uncategorized("Stationery"), Uncategorized("Toner"));
        // The next issue date is yesterday, so the recurring payment is already due and shows as
        // pending.
        var rent = new RecurringPayment { Key = Guid.NewGuid(), NextIssueDate = DateTime.Today.AddDays(-1), PaidFrom = bank.Key, Description = "Monthly rent" };
        ApplicationData.Process(business, [office, tax, stationery, toner, rent]);

        Assert.Contains("Stationery", await server.Client.GetStringAsync(new UncategorizedPayments { FileID = business }.ToUrl()));
        Assert.Contains("Monthly rent", await server.Client.GetStringAsync(new PendingPayments { FileID = business }.ToUrl()));
        Assert.Contains("/pending-payments?", await server.Client.GetStringAsync(new Payments { FileID = business }.ToUrl()));
        var update = new PaymentsTaxAndAccountUpdate { FileID = business };
        Assert.Contains("Toner", await server.Client.GetStringAsync(update.ToUrl()));

        // Two item slots are posted but only the first names a payment, and the assertions below
        // expect only that payment to take the chosen account and tax code.
        await Post(update, new() { ["Items[0].Key"] = stationery.Key.ToString(), ["Items[0].Index"] = "0", ["Items[1].Index"] = "0", ["Items"] = "2", ["Account"] = office.Key.ToString(), ["TaxCode"] = tax.Key.ToString() });

        var line = ApplicationData.Get(business).SingleOrDefault<Payment>(stationery.Key).Lines[0];
        Assert.Equal((office.Key, tax.Key), (line.Account, line.TaxCode));
        // The toner payment's line keeps no account, so it must still be listed as uncategorized
        // afterwards.
        Assert.Null(ApplicationData.Get(business).SingleOrDefault<Payment>(toner.Key).Lines[0].Account);
        var left = await server.Client.GetStringAsync(new UncategorizedPayments { FileID = business }.ToUrl());
        Assert.DoesNotContain("Stationery", left);
        Assert.Contains("Toner", left);
    }

    [Fact]
    public async Task AReceiptRuleAndAPaymentRuleCategorizeTheMatchingBankLines()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        var interest = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Interest received" };
        var charges = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Bank charges" };
        var receipt = new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 31), ReceivedIn = bank.Key, Description = "INTEREST March", Lines = [new() { Amount = 12 }] };
        var other = new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 31), ReceivedIn = bank.Key, Description = "Deposit", Lines = [new() { Amount = 50 }] };
        var payment = new Payment { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 31), PaidFrom = bank.Key, Description = "Card fee and charges", Lines = [new() { Amount = 10 }] };
        ApplicationData.Process(business, [interest, charges, receipt, other, payment]);
        // The rule only looks at the current account, and its lowercase "interest" is expected to
        // match "INTEREST March" but not "Deposit".
        await Save(new ReceiptRuleForm { FileID = business },
            $"{{\"IfBankAccountIs\":\"{bank.Key}\",\"Conditions\":[{{\"AndDescriptionContains\":\"interest\"}}],\"Lines\":[{{\"Account\":\"{interest.Key}\"}}]}}");
        // A fixed 2 goes to one account and what is left to the other.
        await Save(new PaymentRuleForm { FileID = business },
            $"{{\"Conditions\":[{{\"AndDescriptionContains\":\"fee\"}}],\"Lines\":[{{\"Account\":\"{charges.Key}\",\"Amount\":\"Amount\",\"ExactAmount\":2}},{{\"Account\":\"{interest.Key}\",\"Amount\":\"Percentage\",\"Percentage\":100}}]}}");

        // Applies whatever a page proposes: each hidden input named Item carries one proposal.
        async Task Apply(BusinessTemplate page)
        {
            var proposals = Regex.Matches(await server.Client.GetStringAsync(page.ToUrl()), @"name=""Item"" value=""([^""]+)""").Select(x => x.Groups[1].Value).ToArray();
            // Exactly one proposal is expected per page, since only one receipt and one payment
            // meet their rule's conditions.
            Assert.Single(proposals);
            // The proposals are sent back as one comma-joined field to apply them in a single
            // batch.
            await Post(page, new() { ["BatchOperationItems"] = string.Join(",", proposals) });
        }
        await Apply(new UncategorizedReceipts { FileID = business });
        await Apply(new UncategorizedPayments { FileID = business });

        // The receipt rule assigns the account and leaves the amount of 12 as it was.
        Assert.Equal((interest.Key, 12m), (ApplicationData.Get(business).SingleOrDefault<Receipt>(receipt.Key).Lines.Single().Account, ApplicationData.Get(business).SingleOrDefault<Receipt>(receipt.Key).Lines.Single().Amount));
        // The deposit fails the description condition, so it stays uncategorized.
        Assert.True(ApplicationData.Get(business).SingleOrDefault<Receipt>(other.Key).IsUncategorized());
        // The payment of 10 is split into the fixed 2 and the remaining 8, in the rule's line
        // order.
        Assert.Equal([(charges.Key, 2m), (interest.Key, 8m)], ApplicationData.Get(business).SingleOrDefault<Payment>(payment.Key).Lines.Select(x => (x.Account!.Value, x.Amount)));
    }

    [Fact]
    public async Task AnExchangeRateEnteredForAForeignCurrencyShowsAForeignReceiptInBaseCurrency()
    {
        var business = await NewBusiness();
        var euro = new ForeignCurrency { Key = Guid.NewGuid(), Code = "EUR", Name = "Euro" };
        ApplicationData.Process(business, euro);
        var bank = Bank(business, "Euro account", euro.Key);
        ApplicationData.Process(business, new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 10), ReceivedIn = bank.Key, Description = "Fees from Paris", Lines = [new() { Amount = 100 }] });

        // The rate is dated before the receipt, so it applies to the receipt on 2024-03-10.
        await Save(new ExchangeRateForm { FileID = business }, $"{{\"Currency\":\"{euro.Key}\",\"Date\":\"2024-03-01\",\"ExchangeRateValue\":1.25}}");

        var rate = Assert.Single(All<ExchangeRate>(business));
        var rates = await server.Client.GetStringAsync(new ExchangeRates { FileID = business }.ToUrl());
        Assert.Contains("1 EUR = 1.25", rates);
        Assert.Contains("/exchange-rate-transactions?", rates);
        var used = await server.Client.GetStringAsync(new ExchangeRateTransactions { FileID = business, ExchangeRate = rate.Key }.ToUrl());
        Assert.Contains("Fees from Paris", used);
        // Worked example: 100 EUR at 1.25 is shown as EUR 100.00 and as 125.00 in base currency.
        Assert.Contains(">EUR 100.00<", used);
        Assert.Contains(">125.00<", used);
        // The single balancing entry in the ledger carries the converted 125 as its base amount.
        Assert.Equal(125, new GeneralLedger(business).Single(x => x.IsBalancing).BaseAmount);
    }

    [Fact]
    public async Task AnExpenseClaimPostsToThePayersAccount()
    {
        var business = await NewBusiness();
        var travel = new ProfitAndLossStatementAccount { Key = Guid.NewGuid(), Name = "Travel" };
        ApplicationData.Process(business, travel);
        // The payer is created through its own form, then read back from the store to get its key.
        await Save(new ExpenseClaimsPayerForm { FileID = business }, "{\"Name\":\"Jane Owner\"}");
        var payer = Assert.Single(All<ExpenseClaimsPayer>(business));

        await Save(new ExpenseClaimForm { FileID = business },
            $"{{\"Date\":\"2024-03-05\",\"Reference\":\"EC1\",\"PaidBy\":\"{payer.Key}\",\"Lines\":[{{\"Account\":\"{travel.Key}\",\"Amount\":64,\"LineDescription\":\"Train\"}}]}}");

        var claim = Assert.Single(All<ExpenseClaim>(business));
        var owed = Assert.Single(new GeneralLedger(business), x => x.GeneralLedgerAccount.Key == AccountKeys.ExpenseClaims);
        // The claim's 64 sits on the expense claims account as -64, tied to the payer who is owed
        // it.
        Assert.Equal((-64m, payer.Key), (owed.AccountAmount, owed.ExpenseClaimPayer.Key));
        var view = await server.Client.GetStringAsync(new ExpenseClaimView { FileID = business, Key = claim.Key }.ToUrl());
        Assert.Contains("Jane Owner", view);
        Assert.Contains("Train", view);
        Assert.Contains(">64.00<", await server.Client.GetStringAsync(new ExpenseClaims { FileID = business }.ToUrl()));
    }

    [Fact]
    public async Task AReconciliationLeavesPendingLinesOutOfTheClearedBalance()
    {
        var business = await NewBusiness();
        var bank = Bank(business);
        // The receipt leaves its cleared status unset, while the 80 payment is marked pending and
        // so must stay out of the cleared balance.
        ApplicationData.Process(business, [
            new Receipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), ReceivedIn = bank.Key, Lines = [new() { Amount = 500 }] },
            new Payment { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 2), PaidFrom = bank.Key, Cleared = BankAccountClearStatus.Pending, Lines = [new() { Amount = 80 }] }]);

        // Its form offers the bank and cash accounts, not the chart's.
        var form = await server.Client.GetStringAsync(new BankReconciliationForm { FileID = business }.ToUrl());
        // The account select shows bank and cash accounts by name and must not offer chart
        // accounts such as accounts payable.
        Assert.Contains(">Current account<", form);
        Assert.DoesNotContain(">Accounts payable<", form);
        await Save(new BankReconciliationForm { FileID = business }, $"{{\"Date\":\"2024-03-31\",\"BankAccount\":\"{bank.Key}\",\"StatementBalance\":490}}");

        var page = await server.Client.GetStringAsync(new BankReconciliations { FileID = business }.ToUrl());
        // Worked example: the statement says 490, the cleared balance counts only the 500 receipt,
        // and the difference shown is 490 - 500 = -10.
        Assert.Contains(">490.00<", page);
        Assert.Contains(">500.00<", page);
        Assert.Contains(">-10.00<", page);
    }
}
