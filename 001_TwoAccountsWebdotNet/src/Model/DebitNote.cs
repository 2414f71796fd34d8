/*
 * A debit note to a supplier, stored with protobuf-net, that posts as the mirror of a credit note.
 * GetGeneralLedgerTransactions looks up the supplier, opens a Posting in the supplier's currency
 * at the note's rate, adds the non-null lines with sign -1, sets their total against accounts
 * payable as the balancing line, and has Finish stamp the transactions with the supplier.
 */
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("08e0f3dc-0bbb-48df-9acf-9619fdcb5e79")]
public class DebitNote : Transaction
{
    [ProtoMember(1)] public Guid? Supplier;
    [ProtoMember(2)] public DateTime IssueDate;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
    [ProtoMember(5)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(6)] public CustomFields CustomFields;
    [ProtoMember(7)] public Line[] Lines;
    [ProtoMember(8)] public string Reference;
    [ProtoMember(9)] public string Description;
    /// <summary>The invoice it reduces; with none, it settles the supplier's oldest open invoices.</summary>
    [ProtoMember(10)] public Guid? PurchaseInvoice;
    [ProtoMember(11)] public bool AmountsIncludeTax;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>The reverse of a purchase invoice: credits the lines' accounts and tax, debits the supplier's payable (the balancing line, allocated to the invoice it names).</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, IssueDate, supplier?.Currency, ExchangeRate, ExchangeRateIsInverse);
        // Unlike CreditNote's call, no stockLines argument is passed.
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, -1);
        // The payable takes the total itself, where CreditNote's receivable takes its negative:
        // lines totalling 50 give a payable of 50.
        var payable = posting.Add(AccountKeys.AccountsPayable, total);
        payable.IsBalancing = true;
        payable.PurchaseInvoice = database.SingleOrDefault<PurchaseInvoice>(PurchaseInvoice);
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            // With no supplier found, Supplier and Contact are both null.
            x.Contact = supplier?.Name;
        });
    }
}
