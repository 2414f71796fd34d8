/*
 * Lists credit notes, one column per public Get method, each returning one value per row in row
 * order. The customer and invoice columns look up the linked records by key and show an empty cell
 * when none matches. The amount is not stored on the note: it comes from the note's own general
 * ledger entries, taking the single balancing entry and its amount with currency as
 * GetReversedTransactionAmountWithCurrency gives it.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.CreditNotes;

/// <summary>The Credit Notes tab: each credit note with its customer, the invoice it reduces and its total.</summary>
[ProtoContract]
internal sealed class CreditNotes : NakedObjectsWithAutomaticRows<CreditNote>
{
    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("4f6b8d0f-2b4d-4f6b-9d0f-4b6d8f0b2d45")]
    public DateTime[] GetIssueDate(CreditNote[] rows) => rows.Select(x => x.IssueDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("6b8d0f2b-4d6f-4b8d-8f2b-6d8f0b2d4f67")]
    public string[] GetReference(CreditNote[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("8d0f2b4d-6f8b-4d0f-ab4d-8f0b2d4f6b89")]
    public string[] GetCustomer(CreditNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("0f2b4d6f-8b0d-4f2b-9d6f-0b2d4f6b8d0a")]
    public string[] GetSalesInvoice(CreditNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A credit note with no invoice, or one whose key matches none, shows an empty cell.
        return rows.Select(x => database.SingleOrDefault<SalesInvoice>(x.SalesInvoice)?.Reference).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("2b4d6f8b-0d2f-4b4d-8f8b-2d4f6b8d0f2c")]
    public string[] GetDescription(CreditNote[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the credit note takes off, tax included, in the customer's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("4d6f8b0d-2f4b-4d6f-ab0d-4f6b8d0f2b4e")]
    public Tuple<decimal, Currency>[] GetAmount(CreditNote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless exactly one of the note's ledger entries is balancing, so a note
        // with none, or with several, stops the whole column.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}
