/*
 * Lists withholding tax receipts, one column per method. Each method takes the rows and returns
 * one value per row, in the rows' order. The customer, invoice and amount columns each load the
 * business's database by FileID and resolve each row's references in it. The form class adds no
 * members of its own to NakedVueForm.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.WithholdingTaxReceipts;

/// <summary>The Withholding Tax Receipts tab: the tax customers withheld, each against the invoice it settles.</summary>
[ProtoContract]
internal sealed class WithholdingTaxReceipts : NakedObjectsWithAutomaticRows<WithholdingTaxReceipt>
{
    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("0f2b4d6f-8b0d-4f2b-9d6f-0b2d4f6b8d07")]
    public DateTime[] GetDate(WithholdingTaxReceipt[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("2b4d6f8b-0d2f-4b4d-8f8b-2d4f6b8d0f29")]
    public string[] GetReference(WithholdingTaxReceipt[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("4d6f8b0d-2f4b-4d6f-ab0d-4f6b8d0f2b4b")]
    public string[] GetCustomer(WithholdingTaxReceipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A row whose Customer matches no record gets a null name instead of failing.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("6f8b0d2f-4b6d-4f8b-9d2f-6b8d0f2b4d6d")]
    public string[] GetSalesInvoice(WithholdingTaxReceipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // As with customers, an unmatched SalesInvoice gives a null reference for that row.
        return rows.Select(x => database.SingleOrDefault<SalesInvoice>(x.SalesInvoice)?.Reference).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("8b0d2f4b-6d8f-4b0d-8f4b-8d0f2b4d6f8f")]
    public Tuple<decimal, Currency>[] GetAmount(WithholdingTaxReceipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single needs exactly one balancing ledger transaction per receipt. If a receipt has none
        // or several, this throws and the whole column fails.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}

/// <summary>The form of a withholding tax receipt.</summary>
[ProtoContract]
internal sealed class WithholdingTaxReceiptForm : NakedVueForm<WithholdingTaxReceipt>
{
}
