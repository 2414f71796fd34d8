/*
 * Lists purchase invoices with their supplier, total and balance due, plus a header button to
 * batch open or close them. The balance comes from the ledger after automatic matching, grouped by
 * invoice, and only the balance cell links to that invoice's transactions.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices;

/// <summary>
/// The Purchase Invoices tab: each invoice with its supplier, its total and what is left to pay
/// after the supplier's payments and debit notes are matched to the oldest invoices first; a
/// link to the invoices whose closed flag disagrees with that.
/// </summary>
[ProtoContract]
internal sealed class PurchaseInvoices : NakedObjectsWithAutomaticRows<PurchaseInvoice>
{
    /// <summary>Where an invoice's balance stands (PurchaseInvoiceView's status).</summary>
    internal enum BalanceStatus { PaidInFull, Overdue, DueToday, DueTomorrow, DueYesterday, ComingDue, Overpaid }

    protected override void OnHeaderSection(Context context)
    {
        // The base header is written first, so the batch button comes after it.
        base.OnHeaderSection(context);
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new BatchOpenOrClosePurchaseInvoices { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.BatchOpenOrCloseInvoices);
    }

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("849abf26-e346-4b91-8a7d-abb433ac9d67")]
    public DateTime[] GetIssueDate(PurchaseInvoice[] rows) => rows.Select(x => x.IssueDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("c084f27a-a481-49e3-a8e1-01f6f8d1fece")]
    public string[] GetReference(PurchaseInvoice[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("020a4cf0-d8d1-465e-a084-efd12e989b96")]
    public string[] GetSupplier(PurchaseInvoice[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A supplier that is not found leaves the cell null rather than throwing.
        return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("7c3fc516-8f41-4803-8ba7-f8dd12c1191f")]
    public string[] GetDescription(PurchaseInvoice[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("93fcc810-2948-4ead-ab5e-7f85adcc4db8")]
    public Tuple<decimal, Currency>[] GetInvoiceTotal(PurchaseInvoice[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single requires exactly one balancing line per invoice and throws otherwise; the total
        // is that line's amount with its currency.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }

    /// <summary>What is still owed on each invoice, positive, as PurchaseInvoiceTransactions lists it.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("ea3df59f-f940-4f7e-a142-c39d984c3273")]
    public Tuple<decimal, Currency>[] GetBalanceDue(PurchaseInvoice[] rows)
    {
        // Only accounts payable lines tied to an invoice count; their account amounts are summed
        // and negated, and the currency is taken from the first line of the group. An invoice
        // credited 1,000 and matched with a 400 payment sums to -600 and shows 600 due.
        var balances = new GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices().Where(x => x.GeneralLedgerAccount.IsAccountsPayable && x.PurchaseInvoice != null)
            .GroupBy(x => x.PurchaseInvoice.Key).ToDictionary(x => x.Key, x => Tuple.Create(-x.Sum(y => y.AccountAmount), x.First().AccountCurrency));
        // An invoice with no such lines gets a null tuple from GetValueOrDefault, not zero.
        return rows.Select(x => balances.GetValueOrDefault(x.Key)).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // Only the BalanceDue column is wrapped in a link; for the others the using gets null and
        // the cell is written plain.
        using (column.MergeTag == nameof(Strings.BalanceDue) ? A(new PurchaseInvoiceTransactions { FileID = FileID, PurchaseInvoice = ((PurchaseInvoice)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
