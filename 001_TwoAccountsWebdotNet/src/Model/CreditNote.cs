/*
 * A credit note to a customer, stored with protobuf-net, and how it posts to the general ledger.
 * GetGeneralLedgerTransactions looks up the customer, opens a Posting in that customer's currency
 * at the note's exchange rate, adds the non-null lines, sets their total against accounts
 * receivable, and lets Finish stamp the transactions with the customer.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("6ff80308-7a1c-4bc8-804c-04fe5a3fcfc9")]
public class CreditNote : Transaction
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(2)] public DateTime IssueDate;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Description;
    [ProtoMember(5)] public Guid? Customer;
    /// <summary>The invoice it reduces; with none, it settles the customer's oldest open invoices.</summary>
    [ProtoMember(6)] public Guid? SalesInvoice;
    [ProtoMember(7)] public string BillingAddress;
    [ProtoMember(8)] public Line[] Lines;
    [ProtoMember(9)] public bool AmountsIncludeTax;
    [ProtoMember(10)] public Enums.CreditNoteType Type;
    [ProtoMember(11)] public decimal ExchangeRate;
    [ProtoMember(12)] public bool ExchangeRateIsInverse;
    [ProtoMember(13)] public CustomFields CustomFields;
    [ProtoMember(14)] public bool HasLineNumber;
    [ProtoMember(15)] public bool ShowTaxAmountColumn;
    [ProtoMember(16)] public bool TotalAmountInWords;
    [ProtoMember(17)] public bool HasCreditNoteCustomTitle;
    [ProtoMember(18)] public string CreditNoteCustomTitle;
    [ProtoMember(19)] public bool HasCreditNoteCustomTheme;
    [ProtoMember(20)] public Guid? CreditNoteCustomTheme;

    [ProtoContract]
    public class Line : SalesLine
    {
    }

    public override string GetReference() => Reference;

    /// <summary>
    /// A blank or whitespace-only description counts as none.
    /// </summary>
    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>The reverse of an invoice: debits the lines' income and tax, credits the customer's receivable (the balancing line, allocated to the invoice it names).</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Customer>(Customer);
        var posting = new Posting(database, this, IssueDate, customer?.Currency, ExchangeRate, ExchangeRateIsInverse);
        // AddLines returns the lines' total; a null Lines array adds nothing, and this call passes
        // 1 and stockLines where DebitNote passes -1 and no stock flag.
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, 1, stockLines: true);
        // The receivable takes minus the total so the posting balances: lines totalling 100 give a
        // receivable of -100.
        var receivable = posting.Add(AccountKeys.AccountsReceivable, -total);
        receivable.IsBalancing = true;
        receivable.SalesInvoice = database.SingleOrDefault<SalesInvoice>(SalesInvoice);
        // With no customer found, Customer and Contact are both set to null.
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
        });
    }
}
