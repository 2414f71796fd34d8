/*
 * Holds a supplier's quote or a request for one and works out what it would post as a purchase
 * invoice, while reporting itself as outside the general ledger. GetGeneralLedgerTransactions
 * looks up the supplier for the currency. It has Posting debit each line net of tax and the tax
 * accounts with the tax, credits accounts payable with the total, and lets Finish set the supplier
 * on every line.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>A supplier's quote, or the request for one (RequestForQuotation).</summary>
[ProtoContract, Guid("baf1bc60-11c7-4baa-8405-53bf2134e98d")]
public class PurchaseQuote : Transaction
{
    [ProtoMember(1)] public CustomFields CustomFields;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? Supplier;
    [ProtoMember(6)] public Line[] Lines;
    [ProtoMember(7)] public bool AmountsIncludeTax;
    [ProtoMember(8)] public bool HasLineNumber;
    [ProtoMember(9)] public bool ShowTaxAmountColumn;
    [ProtoMember(10)] public bool TotalAmountInWords;
    [ProtoMember(11)] public bool HasPurchaseQuoteCustomTitle;
    [ProtoMember(12)] public string PurchaseQuoteCustomTitle;
    [ProtoMember(13)] public bool HasPurchaseQuoteCustomTheme;
    [ProtoMember(14)] public Guid? PurchaseQuoteCustomTheme;
    [ProtoMember(15)] public bool RequestForQuotation;
    [ProtoMember(16)] public bool RequestForQuotationCustomTitleOption;
    [ProtoMember(17)] public string RequestForQuotationCustomTitle;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    public override bool IsGeneralLedgerTransaction() => false;

    internal override bool IsInGeneralLedger => false;

    /// <summary>What the quote would post as a purchase invoice; the lines' quantities are not repeated on the tax lines.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        // No exchange rate is passed, so a quote in a foreign currency takes the rate in force on
        // its date, and posts unconverted if none is found.
        var posting = new Posting(database, this, Date, supplier?.Currency);
        // An item line with no account goes to inventory on hand or the item's WhenPurchased
        // account, as for a purchase.
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, 1, taxLinesCarryQty: false);
        // As the balancing line, the payable takes up whatever rounding to the base currency
        // leaves in Finish.
        posting.Add(AccountKeys.AccountsPayable, -total).IsBalancing = true;
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            x.Contact = supplier?.Name;
        });
    }
}
