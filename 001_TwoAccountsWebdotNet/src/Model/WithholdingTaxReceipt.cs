using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// Tax a customer withheld from what it paid on an invoice, for which it gives a certificate: it
/// settles that much of the invoice, and the tax is owed back by the tax office.
/// </summary>
[ProtoContract, Guid("3b314ef0-52f6-4952-885d-cdac49532be9")]
public class WithholdingTaxReceipt : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public Guid? Customer;
    [ProtoMember(4)] public Guid? SalesInvoice;
    [ProtoMember(5)] public decimal Amount;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => null;

    /// <summary>Credits the customer's receivable, allocated to the invoice (the balancing line), and debits withholding tax receivable.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Model.Customer>(Customer);
        var posting = new Posting(database, this, Date, customer?.Currency);
        posting.Add(AccountKeys.WithholdingTaxReceivable, Amount);
        var receivable = posting.Add(AccountKeys.AccountsReceivable, -Amount);
        receivable.IsBalancing = true;
        receivable.SalesInvoice = database.SingleOrDefault<Model.SalesInvoice>(SalesInvoice);
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
        });
    }
}
