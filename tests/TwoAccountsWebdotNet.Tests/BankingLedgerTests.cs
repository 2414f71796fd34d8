/*
 * Checks how single banking documents post: payments with tax, transfers within and across
 * currencies, expense claims, the exchange rate a foreign receipt takes, and the matching of bank
 * rules. Each test builds a document and asks it for its lines through Post without saving it, so
 * only master data saved in the constructor or in the test is looked up. Every test gets a euro
 * bank account and a 10% custom tax code.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Tests;

public class BankingLedgerTests
{
    const string Business = "banking";
    readonly ForeignCurrency euro = new() { Key = Guid.NewGuid(), Code = "EUR", Name = "Euro" };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };
    readonly BankOrCashAccount cash = new() { Key = Guid.NewGuid(), Name = "Cash" };
    readonly BankOrCashAccount euroBank = new() { Key = Guid.NewGuid(), Name = "Euro bank" };
    readonly ProfitAndLossStatementAccount travel = new() { Key = Guid.NewGuid(), Name = "Travel" };
    /// <summary>
    /// A custom-rate tax code at 10, which the tests read as 10%: 200 draws 20 of tax and 100 draws
    /// 10.
    /// </summary>
    readonly TaxCode tax = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = Model.Enums.TaxRate.CustomRate, Rate = 10 };

    public BankingLedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        // The currency is set before Process so that the account is stored as a euro account.
        euroBank.Currency = euro.Key;
        ApplicationData.Process(Business, [euro, bank, cash, euroBank, travel, tax]);
    }

    /// <summary>
    /// Posts the document against the current data set without saving it.
    /// </summary>
    static GeneralLedgerTransaction[] Post(Transaction document) => document.GetGeneralLedgerTransactions(ApplicationData.Get(Business));

    /// <summary>
    /// Bank lines of one account: those on the cash at bank account that are tagged with that bank
    /// or cash account.
    /// </summary>
    static GeneralLedgerTransaction[] BankLines(IEnumerable<GeneralLedgerTransaction> lines, BankOrCashAccount account) =>
        lines.Where(x => x.GeneralLedgerAccount.IsCashAtBank && x.BankAccount?.Key == account.Key).ToArray();

    [Fact]
    public void PaymentCreditsTheBankWithTheTotalAndDebitsEachLineNetOfTaxAndTheTax()
    {
        var lines = Post(new Payment
        {
            Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), PaidFrom = bank.Key, AmountsAreTaxExclusive = true,
            Lines = [new() { Account = travel.Key, Amount = 200, TaxCode = tax.Key }, new() { Amount = 5 }],
        });

        // Amounts are tax-exclusive, so the travel line posts 200 net plus 20 of tax, and the line
        // with no account goes to suspense. The bank is credited 200 + 20 + 5 = 225.
        var paid = Assert.Single(lines, x => x.IsBalancing);
        Assert.Equal((-225m, bank.Key), (paid.AccountAmount, paid.BankAccount.Key));
        Assert.Equal((200m, 20m, 5m), (lines.Single(x => x.GeneralLedgerAccount.Key == travel.Key).BaseAmount, lines.Single(x => x.IsTaxTransaction).BaseAmount,
            lines.Single(x => x.GeneralLedgerAccount.Key == AccountKeys.Suspense).BaseAmount));
    }

    [Fact]
    public void TransferCreditsThePayingAccountAndDebitsTheReceivingOne()
    {
        // Both accounts are in the base currency, so the 999 debit amount plays no part.
        var lines = Post(new InterAccountTransfer { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), PaidFrom = bank.Key, CreditAmount = 300, ReceivedIn = cash.Key, DebitAmount = 999 });

        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        Assert.Equal(-300, BankLines(lines, bank).Sum(x => x.AccountAmount));
        // In the same currency the debit amount is not used: what left arrives.
        Assert.Equal(300, BankLines(lines, cash).Sum(x => x.AccountAmount));
    }

    [Fact]
    public void TransferToAnotherCurrencyGivesTheReceivingAccountTheDebitAmountAtTheBaseValueThatLeft()
    {
        // 220 leaves the base-currency bank, and the euro account receives the 200 EUR debit
        // amount valued at that same 220 base. The transfer therefore balances.
        var lines = Post(new InterAccountTransfer { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), PaidFrom = bank.Key, CreditAmount = 220, ReceivedIn = euroBank.Key, DebitAmount = 200 });

        var received = Assert.Single(BankLines(lines, euroBank));
        Assert.Equal((200m, "EUR", 220m), (received.AccountAmount, received.AccountCurrency.GetCode(), received.BaseAmount));
        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
    }

    [Fact]
    public void ExpenseClaimDebitsTheExpenseAndTaxAndCreditsThePayersAccount()
    {
        var payer = new ExpenseClaimsPayer { Key = Guid.NewGuid(), Name = "Owner" };
        var employee = new Employee { Key = Guid.NewGuid(), Name = "Clerk" };
        ApplicationData.Process(Business, [payer, employee]);
        // Builds a claim for 100 of travel with 10% tax, paid by whoever is passed.
        ExpenseClaim Claim(Guid paidBy) => new()
        {
            Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), PaidBy = paidBy,
            Lines = [new() { Account = travel.Key, Amount = 100, TaxCode = tax.Key }],
        };

        var lines = Post(Claim(payer.Key));

        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        Assert.Equal((100m, 10m), (lines.Where(x => x.GeneralLedgerAccount.Key == travel.Key).Sum(x => x.BaseAmount), lines.Where(x => x.IsTaxTransaction).Sum(x => x.BaseAmount)));
        var owed = Assert.Single(lines, x => x.IsBalancing);
        // The payer is owed 100 + 10 = 110, credited to expense claims against the payer's record.
        Assert.Equal((AccountKeys.ExpenseClaims, -110m, payer.Key), (owed.GeneralLedgerAccount.Key, owed.BaseAmount, owed.ExpenseClaimPayer.Key));
        // An employee who paid is owed on the employee clearing account.
        var clearing = Assert.Single(Post(Claim(employee.Key)), x => x.IsBalancing);
        Assert.Equal((AccountKeys.EmployeeClearingAccount, employee.Key), (clearing.GeneralLedgerAccount.Key, clearing.Employee.Key));
    }

    [Fact]
    public void ForeignReceiptWithoutItsOwnRateTakesTheRateInForceOnItsDate()
    {
        // Rates are 1.1 from 1 January, 1.2 from 1 June, and from 1 September 0.8 given as an
        // inverse rate.
        ApplicationData.Process(Business, [
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 1, 1), ExchangeRateValue = 1.1m },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 6, 1), ExchangeRateValue = 1.2m },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 9, 1), ExchangeRateValue = 0.8m, ExchangeRateIsInverse = true }]);
        decimal Base(DateTime date, decimal rate = 0) => Post(new Receipt
        {
            Key = Guid.NewGuid(), Date = date, ReceivedIn = euroBank.Key, ExchangeRate = rate, Lines = [new() { Account = travel.Key, Amount = 100 }],
        }).Single(x => x.IsBalancing).BaseAmount;

        // 1 July falls under the 1 June rate, so 100 × 1.2 = 120.
        Assert.Equal(120, Base(new DateTime(2024, 7, 1)));
        // A date before every rate still takes the earliest one, 1.1, giving 110.
        Assert.Equal(110, Base(new DateTime(2023, 12, 1)));
        // The inverse rate divides, 100 / 0.8 = 125, and applies from its own date.
        Assert.Equal(125, Base(new DateTime(2024, 9, 1)));
        // A rate set on the document wins over the table: 100 × 1.3 = 130.
        Assert.Equal(130, Base(new DateTime(2024, 7, 1), 1.3m));
    }

    [Fact]
    public void BankRuleMatchesItsAccountAndEveryDescriptionTextWhateverTheCase()
    {
        // Both texts must be found. " ACME ", spaces included, still matches "Acme Ltd", as the
        // first assertion expects.
        var rule = new ReceiptRule { IfBankAccountIs = bank.Key, Conditions = [new() { AndDescriptionContains = "card" }, new() { AndDescriptionContains = " ACME " }] };

        Assert.True(rule.IsMatch(bank.Key, "Acme Ltd card payment", 10));
        Assert.False(rule.IsMatch(cash.Key, "Acme Ltd card payment", 10));
        // Right account, but the description lacks "card".
        Assert.False(rule.IsMatch(bank.Key, "Acme Ltd transfer", 10));
        // A rule with no bank account matches any account, and "fee" finds "FEE" whatever the
        // case.
        Assert.True(new PaymentRule { Conditions = [new() { AndDescriptionContains = "fee" }] }.IsMatch(cash.Key, "Bank FEE", 5));
        // 8 is the length of "card" plus the trimmed "ACME": 4 + 4.
        Assert.Equal(8, rule.GetRuleLength());
    }
}
