/*
 * Checks how sales documents post to the general ledger. The constructor points ApplicationData at
 * a fresh temporary directory and stores one customer, sales account, 10% tax code and bank under
 * the "ledger" business. Each test then stores its documents with Process. It either posts one
 * document with Post, which reads the stored business back through ApplicationData.Get, or reads
 * the whole stored ledger through GeneralLedger. On nets one account's BaseAmount across lines,
 * and the assertions treat debits as positive and credits as negative.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

// The test classes share ApplicationData's static state (its BaseDirectory and cache).
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TwoAccountsWebdotNet.Tests;

public class LedgerTests
{
    /// <summary>
    /// Every record is stored under this business name; each test's own directory keeps tests from
    /// seeing one another's records.
    /// </summary>
    const string Business = "ledger";
    readonly Customer customer = new() { Key = Guid.NewGuid(), Name = "Customer" };
    readonly ProfitAndLossStatementAccount sales = new() { Key = Guid.NewGuid(), Name = "Sales" };
    /// <summary>
    /// A custom rate of 10, so 100 of taxed price carries 10 of tax in the assertions below.
    /// </summary>
    readonly TaxCode tax = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = Model.Enums.TaxRate.CustomRate, Rate = 10 };
    readonly BankOrCashAccount bank = new() { Key = Guid.NewGuid(), Name = "Bank" };

    /// <summary>
    /// xUnit builds a new instance for each test, so each test starts on its own empty directory
    /// with only these four records stored.
    /// </summary>
    public LedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        ApplicationData.Process(Business, [customer, sales, tax, bank]);
    }

    /// <summary>
    /// One line at the given unit price with no Qty set, taxed at 10% unless taxed is false;
    /// callers store the invoice with Process before posting or matching it.
    /// </summary>
    SalesInvoice Invoice(DateTime date, decimal amount, bool taxed = true) => new()
    {
        Key = Guid.NewGuid(), IssueDate = date, Customer = customer.Key,
        Lines = [new() { Account = sales.Key, SalesUnitPrice = amount, TaxCode = taxed ? tax.Key : null }],
    };

    /// <summary>
    /// Credits accounts receivable for the customer; with no invoice given the line names none, and
    /// AutomaticallyMatchSalesInvoices then allocates it, as the oldest-open-invoice test shows.
    /// </summary>
    Receipt Receipt(DateTime date, decimal amount, Guid? invoice = null) => new()
    {
        Key = Guid.NewGuid(), Date = date, ReceivedIn = bank.Key, PaidBy = PayerPayeeType.Customer, Customer = customer.Key,
        Lines = [new() { Account = AccountKeys.AccountsReceivable, Amount = amount, AccountsReceivableSalesInvoice = invoice }],
    };

    /// <summary>
    /// Resolves the document against the stored business, so the records it refers to must be
    /// processed first.
    /// </summary>
    static GeneralLedgerTransaction[] Post(Transaction document) => document.GetGeneralLedgerTransactions(ApplicationData.Get(Business));

    /// <summary>
    /// Net amount on one account: with credits negative, -130 means 130 credited.
    /// </summary>
    static decimal On(IEnumerable<GeneralLedgerTransaction> lines, Guid account) => lines.Where(x => x.GeneralLedgerAccount.Key == account).Sum(x => x.BaseAmount);

    [Fact]
    public void InvoiceDebitsReceivableAndCreditsEachLineNetOfTaxAndTheTax()
    {
        var invoice = Invoice(new DateTime(2024, 1, 1), 50);
        // Two lines: 2 × 50 = 100 taxed at 10% and 30 untaxed, so 130 of sales, 10 of tax and 140
        // receivable.
        invoice.Lines = [new() { Account = sales.Key, Qty = 2, SalesUnitPrice = 50, TaxCode = tax.Key }, new() { Account = sales.Key, SalesUnitPrice = 30 }];
        ApplicationData.Process(Business, invoice);

        var lines = Post(invoice);

        // Debits and credits of the one document balance to zero.
        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        Assert.Equal(-130, On(lines, sales.Key));
        Assert.Equal(-10, On(lines, AccountKeys.TaxPayable));
        // Only the receivable line balances the document, and it names both the customer and the
        // invoice.
        var receivable = Assert.Single(lines, x => x.IsBalancing);
        Assert.True(receivable.GeneralLedgerAccount.IsAccountsReceivable);
        Assert.Equal((140m, customer.Key, invoice.Key), (receivable.AccountAmount, receivable.Customer.Key, receivable.SalesInvoice.Key));
    }

    [Fact]
    public void AmountsIncludingTaxAreSplitIntoIncomeAndTax()
    {
        var invoice = Invoice(new DateTime(2024, 1, 1), 110);
        // With amounts including tax, 110 splits as 110 / 1.1 = 100 of income and 10 of tax.
        invoice.AmountsIncludeTax = true;
        ApplicationData.Process(Business, invoice);

        var lines = Post(invoice);

        Assert.Equal((-100m, -10m, 110m), (On(lines, sales.Key), On(lines, AccountKeys.TaxPayable), On(lines, AccountKeys.AccountsReceivable)));
    }

    [Fact]
    public void CreditNoteReceiptAndLateFeeEachBalanceOnTheirAccounts()
    {
        var invoice = Invoice(new DateTime(2024, 1, 1), 100);
        var creditNote = new CreditNote
        {
            Key = Guid.NewGuid(), IssueDate = new DateTime(2024, 1, 5), Customer = customer.Key, SalesInvoice = invoice.Key,
            Lines = [new() { Account = sales.Key, SalesUnitPrice = 20, TaxCode = tax.Key }],
        };
        var receipt = Receipt(new DateTime(2024, 1, 10), 50);
        var fee = new LatePaymentFee { Key = Guid.NewGuid(), Date = new DateTime(2024, 3, 1), Customer = customer.Key, SalesInvoice = invoice.Key, Amount = 5 };
        // All four are stored before posting; the credit note and the fee name the invoice, the
        // receipt does not.
        ApplicationData.Process(Business, [invoice, creditNote, receipt, fee]);

        var credited = Post(creditNote);
        // The credit note of 20 plus 2 of tax reverses the invoice's signs: sales and tax debited,
        // receivable credited 22 and tied to the invoice.
        Assert.Equal((20m, 2m, -22m), (On(credited, sales.Key), On(credited, AccountKeys.TaxPayable), On(credited, AccountKeys.AccountsReceivable)));
        Assert.Equal(invoice.Key, Assert.Single(credited, x => x.IsBalancing).SalesInvoice.Key);

        var received = Post(receipt);
        Assert.Equal((50m, -50m), (On(received, AccountKeys.CashAtBank), On(received, AccountKeys.AccountsReceivable)));
        // Every receipt line carries the bank the money was received in.
        Assert.All(received, x => Assert.Equal(bank.Key, x.BankAccount.Key));
        Assert.Equal(customer.Key, Assert.Single(received, x => x.GeneralLedgerAccount.IsAccountsReceivable).Customer.Key);

        var charged = Post(fee);
        Assert.Equal((5m, -5m), (On(charged, AccountKeys.AccountsReceivable), On(charged, AccountKeys.LatePaymentFees)));
        // The fee's balancing line gives 5 as the first item of its reversed amount with currency.
        Assert.Equal(5m, Assert.Single(charged, x => x.IsBalancing).GetReversedTransactionAmountWithCurrency().Item1);

        // Taken together, the invoice, credit note, receipt and fee leave the whole stored ledger
        // balanced.
        Assert.Equal(0, new GeneralLedger(Business).Sum(x => x.BaseAmount));
    }

    [Fact]
    public void WithholdingTaxReceiptSettlesItsInvoiceAgainstTaxReceivable()
    {
        var invoice = Invoice(new DateTime(2024, 1, 1), 100);
        // 10 withheld by the customer on the 100 + 10 tax invoice.
        var withheld = new WithholdingTaxReceipt { Key = Guid.NewGuid(), Date = new DateTime(2024, 2, 1), Customer = customer.Key, SalesInvoice = invoice.Key, Amount = 10 };
        ApplicationData.Process(Business, [invoice, withheld]);

        var lines = Post(withheld);

        Assert.Equal((10m, -10m), (On(lines, AccountKeys.WithholdingTaxReceivable), On(lines, AccountKeys.AccountsReceivable)));
        var receivable = Assert.Single(lines, x => x.IsBalancing);
        Assert.Equal((invoice.Key, customer.Key), (receivable.SalesInvoice.Key, receivable.Customer.Key));
        // After matching, the invoice's receivable nets 110 less the 10 withheld: 100.
        Assert.Equal(100, new GeneralLedger(Business).AutomaticallyMatchSalesInvoices().Where(x => x.SalesInvoice?.Key == invoice.Key).Sum(x => x.AccountAmount));
    }

    [Fact]
    public void QuotesAndOrdersStayOutOfTheLedgerAndDeliveriesNetAgainstOrders()
    {
        var item = new InventoryItem { Key = Guid.NewGuid(), Name = "Item" };
        // The quote and the order are each 10 × 5 taxed; the delivery ships 4 of the order.
        var quote = new SalesQuote { Key = Guid.NewGuid(), Customer = customer.Key, Lines = [new() { Item = item.Key, Qty = 10, SalesUnitPrice = 5, TaxCode = tax.Key }] };
        var order = new SalesOrder { Key = Guid.NewGuid(), Customer = customer.Key, Lines = [new() { Item = item.Key, Qty = 10, SalesUnitPrice = 5, TaxCode = tax.Key }] };
        var delivery = new DeliveryNote { Key = Guid.NewGuid(), Customer = customer.Key, SalesOrder = order.Key, Lines = [new() { Item = item.Key, Qty = 4 }] };
        ApplicationData.Process(Business, [item, quote, order, delivery]);

        Assert.Equal(0, Post(quote).Sum(x => x.BaseAmount));
        // Only lines naming customer, item and quantity carry order quantities: 10 ordered less 4
        // delivered leaves 6 outstanding, which the lines show as -6.
        var ordered = Post(order).Concat(Post(delivery)).Where(x => x.Customer != null && x.InventoryItem != null && x.Qty.HasValue);
        Assert.Equal(-6, ordered.Sum(x => x.Qty.Value));

        var ledger = new GeneralLedger(Business).ToArray();
        // The stored ledger leaves quotes and orders out, while the delivery note has one customer
        // line in it, on inventory on hand, though the note is not a general ledger transaction.
        Assert.DoesNotContain(ledger, x => x.Transaction is SalesQuote or SalesOrder);
        var delivered = Assert.Single(ledger, x => x.Transaction is DeliveryNote && x.Customer != null);
        Assert.False(delivered.Transaction.IsGeneralLedgerTransaction());
        Assert.True(delivered.GeneralLedgerAccount.IsInventoryOnHand);
    }

    [Fact]
    public void ReceiptWithoutInvoiceSettlesTheCustomersOldestOpenInvoice()
    {
        var older = Invoice(new DateTime(2024, 1, 1), 100, taxed: false);
        var newer = Invoice(new DateTime(2024, 2, 1), 50, taxed: false);
        var someoneElse = new Customer { Key = Guid.NewGuid(), Name = "Someone else" };
        var other = Invoice(new DateTime(2023, 12, 1), 70, taxed: false);
        other.Customer = someoneElse.Key;
        // Stored out of date order, beside another customer's even older invoice; the 120 receipt
        // names no invoice and the 10 receipt names the newer one.
        ApplicationData.Process(Business, [someoneElse, newer, older, other, Receipt(new DateTime(2024, 3, 1), 120), Receipt(new DateTime(2024, 3, 2), 10, newer.Key)]);

        // This customer's receivable after matching, summed per invoice; lines naming no invoice
        // would group under Guid.Empty.
        var balances = new GeneralLedger(Business).AutomaticallyMatchSalesInvoices()
            .Where(x => x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer?.Key == customer.Key)
            .GroupBy(x => x.SalesInvoice?.Key).ToDictionary(x => x.Key ?? Guid.Empty, x => x.Sum(y => y.AccountAmount));

        // The 120 pays the older 100 in full and its other 20 goes to the newer invoice: 50 - 10 -
        // 20 = 20.
        Assert.Equal(0, balances[older.Key]);
        Assert.Equal(20, balances[newer.Key]);
        Assert.False(balances.ContainsKey(Guid.Empty));
        // Matching stays within a customer, so the other customer's 70 stays open though its
        // invoice is the oldest.
        Assert.Equal(70, new GeneralLedger(Business).AutomaticallyMatchSalesInvoices().Where(x => x.SalesInvoice?.Key == other.Key).Sum(x => x.AccountAmount));
    }

    [Fact]
    public void InvoiceHalfPaidShowsHalfItsIncomeOnCashBasis()
    {
        var invoice = Invoice(new DateTime(2024, 1, 1), 100);
        // 110 invoiced on 1 January and 44 on 2 January; 55 received on 1 February.
        ApplicationData.Process(Business, [invoice, Invoice(new DateTime(2024, 1, 2), 40), Receipt(new DateTime(2024, 2, 1), 55)]);

        // Matching puts the 55 against the older 110, half of it, and the cash basis then takes in
        // that half up to the end date.
        var ledger = new GeneralLedger(Business).AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(new DateTime(2024, 12, 31)).ToArray();

        // Half of the 100 income and of the 10 tax, against the 55 in the bank; the unpaid 44
        // invoice adds nothing.
        Assert.Equal((-50m, -5m, 55m), (On(ledger, sales.Key), On(ledger, AccountKeys.TaxPayable), On(ledger, AccountKeys.CashAtBank)));
        Assert.Equal(0, On(ledger, AccountKeys.AccountsReceivable));
        // Income is dated on the day it was received, not on the invoice date.
        Assert.All(ledger.Where(x => x.GeneralLedgerAccount.Key == sales.Key), x => Assert.Equal(new DateTime(2024, 2, 1), x.Date));
    }
}
