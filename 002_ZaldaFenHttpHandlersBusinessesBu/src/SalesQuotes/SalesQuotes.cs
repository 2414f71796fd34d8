/*
 * Shows the sales quotes tab: each column method takes all rows and returns an array in their
 * order. The amount comes from each quote's single balancing ledger line, and the header adds a
 * button to the quotes' lines that returns here.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesQuotes;

/// <summary>The Sales Quotes tab: each quote with its customer and total, and a link to the quotes' lines.</summary>
[ProtoContract]
internal sealed class SalesQuotes : NakedObjectsWithAutomaticRows<SalesQuote>
{
    protected override void OnHeaderSection(Context context)
    {
        base.OnHeaderSection(context);
        // The button wrapper is hidden when printing; Referrer lets the lines page link back to
        // this tab.
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new SalesQuoteLines { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.Lines);
    }

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("a6d0f3f1-4a3e-4c4e-9d8b-7b2c1e0f5a61")]
    public DateTime[] GetIssueDate(SalesQuote[] rows) => rows.Select(x => x.IssueDate).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("c2b7e9d4-1f6a-4b3c-8e5d-9a0f2c4b6d83")]
    public string[] GetReference(SalesQuote[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("e8f1a2b3-5c6d-4e7f-8a9b-0c1d2e3f4a52")]
    public string[] GetCustomer(SalesQuote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // The customer is looked up per quote, and a missing one gives a null name.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("4d5e6f70-8192-4a3b-9c4d-5e6f708192a4")]
    public string[] GetDescription(SalesQuote[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the quote comes to, tax included, in the customer's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("9a8b7c6d-5e4f-4a3b-8c2d-1e0f9a8b7c65")]
    public Tuple<decimal, Currency>[] GetAmount(SalesQuote[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single requires exactly one balancing line per quote and throws otherwise; the amount
        // keeps its currency, which the column total uses.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetTransactionAmountWithCurrency()).ToArray();
    }
}
