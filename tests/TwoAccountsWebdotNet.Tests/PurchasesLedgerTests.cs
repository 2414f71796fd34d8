/*
 * Checks how purchase documents post to the general ledger, mirroring the sales tests. Each test
 * gets a fresh temporary directory holding one supplier, expense account, 10% tax code and
 * inventory item under the "purchases" business. Post posts one document against the stored
 * business and On nets one account, with debits positive and credits negative. GeneralLedger reads
 * back what was stored.
 */
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Tests;

/// <summary>The postings of the purchase documents.</summary>
public class PurchasesLedgerTests
{
    const string Business = "purchases";
    readonly Supplier supplier = new() { Key = Guid.NewGuid(), Name = "Supplier" };
    readonly ProfitAndLossStatementAccount expenses = new() { Key = Guid.NewGuid(), Name = "Expenses" };
    readonly TaxCode tax = new() { Key = Guid.NewGuid(), Name = "VAT 10%", TaxRate = TaxRate.CustomRate, Rate = 10 };
    readonly InventoryItem widget = new() { Key = Guid.NewGuid(), Name = "Widget" };
    /// <summary>
    /// The withholding-tax-payable account's key is taken from its type; the withholding tests
    /// assert the tax withheld is credited there.
    /// </summary>
    static readonly Guid withholdingTaxPayable = Model.Object.GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount));

    public PurchasesLedgerTests()
    {
        ApplicationData.BaseDirectory = Directory.CreateTempSubdirectory().FullName;
        ApplicationData.Refresh();
        ApplicationData.Process(Business, [supplier, expenses, tax, widget]);
    }

    /// <summary>2 × 50 taxed at 10% and 30 untaxed: 130 and 10 of tax, 140 in all.</summary>
    PurchaseInvoice Invoice() => new()
    {
        Key = Guid.NewGuid(), IssueDate = new DateTime(2026, 1, 10), Supplier = supplier.Key,
        Lines = [new() { Account = expenses.Key, Qty = 2, PurchaseUnitPrice = 50, TaxCode = tax.Key }, new() { Account = expenses.Key, PurchaseUnitPrice = 30 }],
    };

    static GeneralLedgerTransaction[] Post(Transaction document) => document.GetGeneralLedgerTransactions(ApplicationData.Get(Business));

    static decimal On(IEnumerable<GeneralLedgerTransaction> lines, Guid account) => lines.Where(x => x.GeneralLedgerAccount.Key == account).Sum(x => x.BaseAmount);

    [Fact]
    public void DebitNoteCreditsTheLinesAndTaxAndDebitsThePayableOfTheInvoiceItNames()
    {
        var invoice = Invoice();
        var debitNote = new DebitNote
        {
            Key = Guid.NewGuid(), IssueDate = new DateTime(2026, 1, 20), Supplier = supplier.Key, PurchaseInvoice = invoice.Key,
            Lines = [new() { Account = expenses.Key, PurchaseUnitPrice = 20, TaxCode = tax.Key }],
        };
        // The debit note names the invoice and returns 20 of goods plus 2 of tax.
        ApplicationData.Process(Business, [invoice, debitNote]);

        var lines = Post(debitNote);

        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        // Expenses and tax are credited, the reverse of the invoice.
        Assert.Equal((-20m, -2m), (On(lines, expenses.Key), On(lines, AccountKeys.TaxPayable)));
        var payable = Assert.Single(lines, x => x.IsBalancing);
        // The payable is debited 22 and names both the supplier and the invoice.
        Assert.Equal((22m, supplier.Key, invoice.Key), (payable.AccountAmount, payable.Supplier.Key, payable.PurchaseInvoice.Key));
        // What is owed on the invoice: 140 less 22.
        Assert.Equal(-118, new GeneralLedger(Business).Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.PurchaseInvoice?.Key == invoice.Key).Sum(x => x.AccountAmount));
    }

    [Fact]
    public void DebitNoteOfAnInventoryItemWithNoAccountCreditsInventoryOnHand()
    {
        // The line has only an item and no account, and the note is posted without being
        // processed: 2 × 5 = 10 is credited to inventory on hand.
        var debitNote = new DebitNote { Key = Guid.NewGuid(), IssueDate = new DateTime(2026, 1, 20), Supplier = supplier.Key, Lines = [new() { Item = widget.Key, Qty = 2, PurchaseUnitPrice = 5 }] };

        Assert.Equal(-10, On(Post(debitNote), AccountKeys.InventoryOnHand));
    }

    [Fact]
    public void GoodsReceiptPostsNoAmountAndTakesWhatItReceivesOffTheOrdersQuantity()
    {
        var order = new PurchaseOrder { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 5), Supplier = supplier.Key, Lines = [new() { Item = widget.Key, Qty = 10, PurchaseUnitPrice = 5, TaxCode = tax.Key }] };
        // 4 of the 10 ordered are received against the order.
        var receipt = new GoodsReceipt { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 8), Supplier = supplier.Key, PurchaseOrder = order.Key, Lines = [new() { Item = widget.Key, Qty = 4 }] };
        ApplicationData.Process(Business, [order, receipt]);

        // Only one receipt line names the supplier: no amount, 4 taken off, with the item and the
        // order named.
        var received = Assert.Single(Post(receipt), x => x.Supplier != null);
        Assert.Equal((0m, -4m, widget.Key, order.Key, supplier.Key), (received.BaseAmount, received.Qty.Value, received.InventoryItem.Key, received.PurchaseOrder.Key, received.Supplier.Key));
        // The order's quantity is on its item line only, not repeated on the tax line.
        Assert.Equal(6, Post(order).Concat(Post(receipt)).Where(x => x.Qty.HasValue && x.Supplier != null).Sum(x => x.Qty.Value));
    }

    [Fact]
    public void QuotesAndOrdersAreNoPartOfTheLedger()
    {
        var quote = new PurchaseQuote { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 5), Supplier = supplier.Key, Lines = [new() { Account = expenses.Key, PurchaseUnitPrice = 100 }] };
        var order = new PurchaseOrder { Key = Guid.NewGuid(), Date = new DateTime(2026, 1, 5), Supplier = supplier.Key, Lines = [new() { Account = expenses.Key, PurchaseUnitPrice = 100 }] };
        ApplicationData.Process(Business, [quote, order]);

        // Post still gives the order a balancing line of -100, yet the stored ledger holds nothing
        // for either document.
        Assert.Equal(-100, Assert.Single(Post(order), x => x.IsBalancing).AccountAmount);
        Assert.Empty(new GeneralLedger(Business));
    }

    [Fact]
    public void TaxWithheldMovesThatMuchOfThePayableToWithholdingTaxPayable()
    {
        var invoice = Invoice();
        (invoice.WithholdingTax, invoice.WithholdingTaxType, invoice.WithholdingTaxPercentage) = (true, DiscountType.Percentage, 5);

        // Posted without Process, since the master records it names were stored by the
        // constructor.
        var lines = Post(invoice);

        Assert.Equal(0, lines.Sum(x => x.BaseAmount));
        // 5% of the 140 billed, tax included, is 7.
        Assert.Equal(-7, On(lines, withholdingTaxPayable));
        // The payable is 140 less the 7 withheld, and every payable line names the invoice.
        Assert.Equal(-133, On(lines, AccountKeys.AccountsPayable));
        Assert.All(lines.Where(x => x.GeneralLedgerAccount.IsAccountsPayable), x => Assert.Equal(invoice, x.PurchaseInvoice));
        // The withheld line names the supplier.
        Assert.Equal(supplier.Key, Assert.Single(lines, x => x.GeneralLedgerAccount.Key == withholdingTaxPayable).Supplier.Key);
        // The invoice's total stays what the supplier billed.
        Assert.Equal(-140, Assert.Single(lines, x => x.IsBalancing).AccountAmount);
    }

    [Fact]
    public void AFixedAmountOfTaxWithheld()
    {
        var invoice = Invoice();
        (invoice.WithholdingTax, invoice.WithholdingTaxType, invoice.WithholdingTaxAmount) = (true, DiscountType.Amount, 12);

        // A fixed 12 withheld in place of a percentage.
        Assert.Equal(-12, On(Post(invoice), withholdingTaxPayable));
    }
}
