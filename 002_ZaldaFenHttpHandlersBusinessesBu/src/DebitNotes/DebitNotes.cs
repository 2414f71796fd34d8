/*
 * Lists debit notes, one column per public Get method, each returning one value per row in row
 * order. The supplier and purchase invoice columns look up the linked records by key and show an
 * empty cell when none matches. The amount is not stored on the note: it comes from the note's
 * single balancing general ledger entry, taken with GetTransactionAmountWithCurrency, unlike
 * credit notes, which use the reversed form.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.DebitNotes;

/// <summary>The Debit Notes tab: each debit note with its supplier, the invoice it reduces and its total.</summary>
[ProtoContract]
internal sealed class DebitNotes : NakedObjectsWithAutomaticRows<DebitNote>
{
    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("c954613e-28f0-4018-8ddb-5ee6e505e896")]
    public DateTime[] GetIssueDate(DebitNote[] rows) => rows.Select(x => x.IssueDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("8a5cb7b9-4454-4f83-97a0-2424a78b4e42")]
    public string[] GetReference(DebitNote[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("56196aea-320f-476b-9801-bf092f1a25f8")]
    public string[] GetSupplier(DebitNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("50626f48-8d91-4c83-8555-1b3b9c6a0a3e")]
    public string[] GetPurchaseInvoice(DebitNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A debit note with no purchase invoice, or one whose key matches none, shows an empty
        // cell.
        return rows.Select(x => database.SingleOrDefault<PurchaseInvoice>(x.PurchaseInvoice)?.Reference).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("331ae4c4-3090-4398-a1d6-4487a2848c3b")]
    public string[] GetDescription(DebitNote[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the debit note takes off, tax included, in the supplier's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("e80ab267-6216-440b-9ef3-376850f70cfd")]
    public Tuple<decimal, Currency>[] GetAmount(DebitNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless exactly one of the note's ledger entries is balancing, so a note
        // with none, or with several, stops the whole column.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetTransactionAmountWithCurrency()).ToArray();
    }
}
