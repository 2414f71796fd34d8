/*
 * A sales quote for a customer that is kept out of the general ledger but can still build the
 * postings an invoice of its lines would make. They are dated on its issue date and kept in the
 * customer's currency. Lines are priced by SalesLine.ToPostedLine, credited through
 * Posting.AddLines, balanced by a receivable for the total, and tagged with the customer and this
 * quote.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("14bf9092-4ee4-4afc-aedc-f1f1f7912244")]
public class SalesQuote : Transaction
{
    [ProtoMember(1)] public bool HasSalesQuoteCustomTitle;
    [ProtoMember(2)] public string SalesQuoteCustomTitle;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(4)] public DateTime IssueDate;
    [ProtoMember(5)] public DateTime? ExpiryDate;
    [ProtoMember(6)] public string Reference;
    [ProtoMember(7)] public string Description;
    [ProtoMember(8)] public Guid? Customer;
    [ProtoMember(9)] public string BillingAddress;
    [ProtoMember(10)] public Line[] Lines;
    [ProtoMember(11)] public bool AmountsIncludeTax;
    [ProtoMember(12)] public CustomFields CustomFields;
    [ProtoMember(13)] public bool HasLineNumber;
    [ProtoMember(14)] public bool ShowTaxAmountColumn;
    [ProtoMember(15)] public bool ShowItemImages;
    [ProtoMember(16)] public bool TotalAmountInWords;
    [ProtoMember(17)] public bool HideTotalAmount;
    [ProtoMember(18)] public bool HasSalesQuoteCustomTheme;
    [ProtoMember(19)] public Guid? SalesQuoteCustomTheme;

    [ProtoContract]
    public class Line : SalesLine
    {
    }

    /// <summary>
    /// Returns null when the quote has no expiry date.
    /// </summary>
    public DateTime? GetExpiryDate() => ExpiryDate;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// The quote is not a ledger transaction, though GetGeneralLedgerTransactions builds postings
    /// for it.
    /// </summary>
    public override bool IsGeneralLedgerTransaction() => false;

    internal override bool IsInGeneralLedger => false;

    /// <summary>What the quote would post as an invoice, stock aside; the lines' quantities are not repeated on the tax lines.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Customer>(Customer);
        var posting = new Posting(database, this, IssueDate, customer?.Currency);
        // Example: a line with no quantity at 40.00 and 5% off counts as a quantity of one and
        // posts 40.00 - 2.00 = 38.00.
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, -1, taxLinesCarryQty: false);
        posting.Add(AccountKeys.AccountsReceivable, total).IsBalancing = true;
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
            // Only the quote link is set; no sales order or invoice is linked.
            x.SalesQuote = this;
        });
    }
}
