/*
 * A sales order for a customer that is kept out of the general ledger but can still build the
 * postings an invoice with the same lines would make. Its lines are priced by
 * SalesLine.ToPostedLine and credited through Posting.AddLines. A receivable line for the total
 * balances them, and each posted line is then tagged with the customer, this order and the quote
 * it came from.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("2c6af47f-9a64-4f1c-b1ab-8753845ec5ab")]
public class SalesOrder : Transaction
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? Customer;
    [ProtoMember(6)] public string BillingAddress;
    [ProtoMember(7)] public Guid? SalesQuote;
    [ProtoMember(8)] public Line[] Lines;
    [ProtoMember(9)] public bool AmountsIncludeTax;
    [ProtoMember(10)] public CustomFields CustomFields;
    [ProtoMember(11)] public bool HasLineNumber;
    [ProtoMember(12)] public bool ShowTaxAmountColumn;
    [ProtoMember(13)] public bool ShowItemImages;
    [ProtoMember(14)] public bool TotalAmountInWords;
    [ProtoMember(15)] public bool HasSalesOrderCustomTitle;
    [ProtoMember(16)] public string SalesOrderCustomTitle;
    [ProtoMember(17)] public bool HasSalesOrderCustomTheme;
    [ProtoMember(18)] public Guid? SalesOrderCustomTheme;

    [ProtoContract]
    public class Line : SalesLine
    {
    }

    public string GetCodeAndName() => GetReference();

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Both overrides mark the order as not a ledger transaction, even though
    /// GetGeneralLedgerTransactions still builds postings for it.
    /// </summary>
    public override bool IsGeneralLedgerTransaction() => false;

    internal override bool IsInGeneralLedger => false;

    /// <summary>
    /// What the order would post as an invoice, stock aside. Its lines' negative quantities are
    /// what is ordered: delivery notes for the order post the same items positive, so the sum is
    /// what is left to deliver. The quantities are not repeated on the tax lines.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Customer>(Customer);
        // Unlike SalesInvoice, no exchange rate is passed. Only the customer's currency is given,
        // and it is null when the customer is not found.
        var posting = new Posting(database, this, Date, customer?.Currency);
        // Example: Qty 3 at 12.50 with 10% and 1.00 off posts 37.50 - 3.75 - 1.00 = 32.75, and the
        // sign -1 credits it.
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, -1, taxLinesCarryQty: false);
        posting.Add(AccountKeys.AccountsReceivable, total).IsBalancing = true;
        var quote = database.SingleOrDefault<SalesQuote>(SalesQuote);
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
            // The order is set both as the source transaction and as the order that each line
            // belongs to.
            x.SalesOrderAsTransaction = x.SalesOrder = this;
            x.SalesQuote = quote;
        });
    }
}
