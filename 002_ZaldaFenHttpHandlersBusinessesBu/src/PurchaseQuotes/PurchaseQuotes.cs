/*
 * Lists purchase quotes with date, reference, supplier, description and amount, each public Get
 * method mapping the array of quotes to one value per quote in the same order.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseQuotes;

/// <summary>The Purchase Quotes tab: each quote with its supplier and total.</summary>
[ProtoContract]
internal sealed class PurchaseQuotes : NakedObjectsWithAutomaticRows<PurchaseQuote>
{
    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("33bca3af-19db-47af-998f-3927bd60ecd8")]
    public DateTime[] GetDate(PurchaseQuote[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("6b29e272-09e6-4feb-9862-8de5368b5272")]
    public string[] GetReference(PurchaseQuote[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("7818c497-7c5f-4fa0-85d0-492749fdd64d")]
    public string[] GetSupplier(PurchaseQuote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A supplier that is not found gives a null name instead of an exception.
        return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("7cea88e4-be93-4d31-a1b7-52762c15d94e")]
    public string[] GetDescription(PurchaseQuote[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the quote comes to, tax included, in the supplier's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("ae7991e7-5b3b-4fb4-8ed4-36f403e48272")]
    public Tuple<decimal, Currency>[] GetAmount(PurchaseQuote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless the quote has exactly one balancing line; its amount is shown with
        // its currency, and the Sum attribute totals the column.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }
}
