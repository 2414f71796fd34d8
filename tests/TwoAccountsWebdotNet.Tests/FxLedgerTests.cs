/*
 * Checks the revaluation of accounts kept in euros: a receivable left by a part-paid invoice and
 * the bank account that received the payment. The constructor saves three euro rates, the invoice
 * and the receipt. The test then asks a GeneralLedger for revalued lines over a period and reads
 * balances and gains on given dates, with gains shown as credits.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Tests;

/// <summary>The revaluation of the accounts kept in a foreign currency.</summary>
public class FxLedgerTests
{
    const string Business = "fx";
    readonly ForeignCurrency euro = new() { Key = Guid.NewGuid(), Code = "EUR", Name = "Euro" };
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Euro customer" };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Euro bank" };
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    /// <summary>
    /// Key of the foreign exchange gains and losses account, taken from its type.
    /// </summary>
    static readonly Guid GainsAndLosses = Model.Object.GetGuidByType(typeof(ProfitAndLossStatementForeignExchangeGainsLosses));

    public FxLedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        (customer.Currency, bank.Currency) = (euro.Key, euro.Key);
        // Rates are 1.1 from January and 1.2 from February, and from 1 April the inverse of 0.8,
        // which is 1.25.
        ApplicationData.Process(Business, [euro, customer, bank, sales,
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 1, 1), ExchangeRateValue = 1.1m },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 2, 1), ExchangeRateValue = 1.2m },
            new ExchangeRate { Key = Guid.NewGuid(), Currency = euro.Key, Date = new DateTime(2024, 4, 1), ExchangeRateValue = 0.8m, ExchangeRateIsInverse = true },
            // Invoiced 100 EUR at 1.10 (110), 60 EUR received at 1.20 (72).
            new SalesInvoice { Key = Guid.NewGuid(), IssueDate = new DateTime(2024, 1, 10), Customer = customer.Key, Lines = [new() { Account = sales.Key, SalesUnitPrice = 100 }] },
            new Receipt
            {
                Key = Guid.NewGuid(), Date = new DateTime(2024, 2, 10), ReceivedIn = bank.Key, PaidBy = PayerPayeeType.Customer, Customer = customer.Key,
                Lines = [new() { Account = AccountKeys.AccountsReceivable, Amount = 60 }],
            }]);
    }

    /// <summary>
    /// Base balance of one account up to and including a date.
    /// </summary>
    static decimal On(IEnumerable<GeneralLedgerTransaction> lines, Guid account, DateTime date) =>
        lines.Where(x => x.GeneralLedgerAccount.Key == account && x.Date <= date).Sum(x => x.BaseAmount);

    [Fact]
    public void BalancesTakeTheRateInForceAndTheGainOfAPeriodIsWhatTheRatesMovedWithinIt()
    {
        var end = new DateTime(2024, 4, 30);
        // Revalues the two months from 1 March to the end date.
        var lines = new GeneralLedger(Business).RevaluateForeignExchangeAccounts(new DateTime(2024, 3, 1), end).ToArray();

        // At 1.25 on the end date: 40 EUR owed is 50, 60 EUR held is 75.
        Assert.Equal((50m, 75m, 0m), (On(lines, AccountKeys.AccountsReceivable, end), On(lines, AccountKeys.CashAtBank, end), lines.Sum(x => x.BaseAmount)));
        // The day before the period the receivable moved from 38 to 48 (a gain of 10); within it the rate moved 1.20 to 1.25: 2 + 3.
        var added = lines.Where(x => x.Transaction == null).ToArray();
        Assert.Equal(-10m, added.Where(x => x.Date == new DateTime(2024, 2, 29) && x.GeneralLedgerAccount.Key == GainsAndLosses).Sum(x => x.BaseAmount));
        Assert.Equal(-5m, added.Where(x => x.Date == end && x.ProfitAndLossAccount?.Key == GainsAndLosses).Sum(x => x.BaseAmount));
        // Each revaluation line added on the end date keeps the customer or bank account whose
        // balance it revalues.
        Assert.Equal(customer.Key, added.Single(x => x.Date == end && x.GeneralLedgerAccount.IsAccountsReceivable).Customer.Key);
        Assert.Equal(bank.Key, added.Single(x => x.Date == end && x.GeneralLedgerAccount.IsCashAtBank).BankAccount.Key);
        // With no from date the whole difference lands on the date; the ledger itself is left as it was.
        var toDate = new GeneralLedger(Business).RevaluateForeignExchangeAccounts(toDate: end);
        // Here the 10 from before March and the 5 within the period come as one credit of 15.
        Assert.Equal(-15m, toDate.Where(x => x.Date == end && x.Transaction == null && x.ProfitAndLossAccount != null).Sum(x => x.BaseAmount));
        // A new ledger has no line without a Transaction, so the revaluation lines were returned
        // but not stored.
        Assert.DoesNotContain(new GeneralLedger(Business), x => x.Transaction == null);
    }
}
