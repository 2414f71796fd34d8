using System.Collections;
using TwoAccountsWebdotNet.Model;

namespace TwoAccountsWebdotNet.Query.GeneralLedger;

/// <summary>
/// The ledger of a business: the lines of all its documents but quotes and orders (the lines of
/// delivery notes carry quantities only; IsGeneralLedgerTransaction tells them apart). Each step
/// returns a new ledger and leaves this one, and its lines, as they are.
/// </summary>
public partial class GeneralLedger : IEnumerable<GeneralLedgerTransaction>
{
    readonly GeneralLedgerTransaction[] lines;
    readonly Currency baseCurrency;

    public GeneralLedger(string fileId) : this(ApplicationData.Get(fileId))
    {
    }

    internal GeneralLedger(Database database) : this(WithReportingCategories(database, database.OfType<Transaction>()
        .Where(x => x.IsInGeneralLedger).SelectMany(x => x.GetGeneralLedgerTransactions(database)).ToArray()), new CurrencyProvider(database).Get())
    {
        this.database = database;
    }

    GeneralLedger(GeneralLedgerTransaction[] lines, Currency baseCurrency) => (this.lines, this.baseCurrency) = (lines, baseCurrency);

    public IEnumerator<GeneralLedgerTransaction> GetEnumerator() => ((IEnumerable<GeneralLedgerTransaction>)lines).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Allocates the receivable lines that name no invoice (receipts, credit notes) to the open
    /// invoices of their customer, oldest issue date first; a line larger than an invoice's
    /// balance is split between invoices, and what no invoice takes stays unallocated. None or no
    /// customers given means all customers.
    /// </summary>
    public GeneralLedger AutomaticallyMatchSalesInvoices(params Guid[] customers) => Match(
        x => x.GeneralLedgerAccount.IsAccountsReceivable, x => x.Customer?.Key, customers,
        x => x.SalesInvoice, (x, invoice) => x.SalesInvoice = (SalesInvoice)invoice, x => ((SalesInvoice)x).IssueDate);

    /// <summary>The same for the payable lines, suppliers and purchase invoices (whose balances are negative).</summary>
    public GeneralLedger AutomaticallyMatchPurchaseInvoices(params Guid[] suppliers) => Match(
        x => x.GeneralLedgerAccount.IsAccountsPayable, x => x.Supplier?.Key, suppliers,
        x => x.PurchaseInvoice, (x, invoice) => x.PurchaseInvoice = (PurchaseInvoice)invoice, x => ((PurchaseInvoice)x).IssueDate, -1);

    GeneralLedger Match(Func<GeneralLedgerTransaction, bool> isControl, Func<GeneralLedgerTransaction, Guid?> party, Guid[] parties,
        Func<GeneralLedgerTransaction, Model.Object> invoiceOf, Action<GeneralLedgerTransaction, Model.Object> allocate, Func<Model.Object, DateTime> issueDate, int sign = 1)
    {
        var replaced = new Dictionary<GeneralLedgerTransaction, List<GeneralLedgerTransaction>>();
        var control = lines.Where(x => isControl(x) && party(x).HasValue && (parties == null || parties.Length == 0 || parties.Contains(party(x).Value)));
        foreach (var partyLines in control.GroupBy(x => party(x).Value))
        {
            // What each invoice is owed (sign turns a payable's negative balance positive), oldest first.
            var open = partyLines.Where(x => invoiceOf(x) != null).GroupBy(invoiceOf)
                .Select(x => (Invoice: x.Key, Balance: sign * x.Sum(y => y.AccountAmount)))
                .OrderBy(x => issueDate(x.Invoice)).ToList();
            foreach (var line in partyLines.Where(x => invoiceOf(x) == null && sign * x.AccountAmount < 0).OrderBy(x => x.Date).ToArray())
            {
                var parts = replaced[line] = [];
                var rest = line;
                for (var i = 0; i < open.Count && rest != null; i++)
                {
                    if (open[i].Balance <= 0)
                        continue;
                    var part = Math.Min(open[i].Balance, -sign * rest.AccountAmount);
                    var (allocated, remaining) = Split(rest, sign * -part);
                    allocate(allocated, open[i].Invoice);
                    parts.Add(allocated);
                    open[i] = (open[i].Invoice, open[i].Balance - part);
                    rest = remaining;
                }
                if (rest != null)
                    parts.Add(rest);
            }
        }
        return new GeneralLedger(lines.SelectMany(x => replaced.TryGetValue(x, out var parts) ? parts : [x]).ToArray(), baseCurrency) { database = database };
    }

    /// <summary>
    /// A copy of the line for that part of its account amount, and one for the rest (null when
    /// nothing is left); the transaction and base amounts are shared in the same proportion.
    /// </summary>
    (GeneralLedgerTransaction Part, GeneralLedgerTransaction Remaining) Split(GeneralLedgerTransaction line, decimal accountAmount)
    {
        var part = line.Clone();
        if (accountAmount == line.AccountAmount)
            return (part, null);
        var share = accountAmount / line.AccountAmount;
        part.AccountAmount = accountAmount;
        part.TransactionAmount = line.TransactionCurrency.Round(line.TransactionAmount * share);
        part.BaseAmount = line.AccountCurrency is BaseCurrency ? accountAmount : baseCurrency.Round(line.BaseAmount * share);
        var rest = line.Clone();
        rest.AccountAmount -= part.AccountAmount;
        rest.TransactionAmount -= part.TransactionAmount;
        rest.BaseAmount -= part.BaseAmount;
        return (part, rest);
    }

    /// <summary>
    /// Turns the sales invoices to cash basis, after matching: an invoice's income and tax lines
    /// are recognised on the dates its receivable is settled, each time for the share settled, and
    /// the receivable lines of the invoice and of what settles it drop out. So the receipt's bank
    /// line stands against the income, and an invoice half paid shows half its income. Each
    /// settlement keeps its own date, so the result is exact at each of the dates the caller
    /// reports at, and at any other.
    /// </summary>
    public GeneralLedger ConvertSalesInvoicesToCashBasis2(params DateTime[] dates) =>
        ToCashBasis(x => x.GeneralLedgerAccount.IsAccountsReceivable, x => x.SalesInvoiceAsTransaction, x => x.SalesInvoice);

    /// <summary>The same for the purchase invoices and the payable lines that settle them.</summary>
    public GeneralLedger ConvertPurchaseInvoicesToCashBasis2(params DateTime[] dates) =>
        ToCashBasis(x => x.GeneralLedgerAccount.IsAccountsPayable, x => x.PurchaseInvoiceAsTransaction, x => x.PurchaseInvoice);

    GeneralLedger ToCashBasis(Func<GeneralLedgerTransaction, bool> isControl, Func<GeneralLedgerTransaction, Model.Object> ownInvoice, Func<GeneralLedgerTransaction, Model.Object> allocatedTo)
    {
        // The stock movements of an invoice stay where they are: only its money moves to cash basis.
        var invoices = lines.Where(x => ownInvoice(x) != null && x.Transaction == ownInvoice(x)).GroupBy(ownInvoice).ToDictionary(x => x.Key, x => x.ToArray());
        var result = new List<GeneralLedgerTransaction>();
        foreach (var line in lines)
        {
            if (ownInvoice(line) != null && line.Transaction == ownInvoice(line) && !line.IsCostOfGoodsSold)
                continue;
            var invoiceLines = allocatedTo(line) is { } invoice ? invoices.GetValueOrDefault(invoice) : null;
            var total = invoiceLines?.Where(isControl).Sum(x => x.AccountAmount) ?? 0;
            // A settlement of the invoice (a receivable credit, a payable debit) gives way to the
            // invoice's other lines, for the share of the invoice's total it settles. Anything
            // else, such as a fee added to the invoice, stays as it is.
            if (!isControl(line) || line.AccountAmount * total >= 0)
            {
                result.Add(line);
                continue;
            }
            var share = -line.AccountAmount / total;
            var recognised = invoiceLines.Where(x => !isControl(x) && !x.IsCostOfGoodsSold).Select(x =>
            {
                var part = x.Clone();
                part.Date = line.Date;
                part.TransactionAmount = x.TransactionCurrency.Round(x.TransactionAmount * share);
                part.BaseAmount = baseCurrency.Round(x.BaseAmount * share);
                part.AccountAmount = x.AccountCurrency is BaseCurrency ? part.BaseAmount : x.AccountCurrency.Round(x.AccountAmount * share);
                part.TaxAmount = x.TaxAmount.HasValue ? x.TransactionCurrency.Round(x.TaxAmount.Value * share) : null;
                part.Qty = x.Qty.HasValue ? x.Qty * share : null;
                return part;
            }).ToArray();
            // Rounding each share may leave the recognised lines a cent off the settlement: the
            // largest line takes it, so that they balance the settlement's other side.
            if (recognised.Length > 0)
            {
                var largest = recognised.MaxBy(x => Math.Abs(x.BaseAmount));
                largest.BaseAmount -= recognised.Sum(x => x.BaseAmount) - line.BaseAmount;
                if (largest.AccountCurrency is BaseCurrency)
                    largest.AccountAmount = largest.BaseAmount;
            }
            result.AddRange(recognised);
        }
        return new GeneralLedger(result.ToArray(), baseCurrency) { database = database };
    }
}
