using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>A fee charged to a customer for an invoice paid late; it adds to what the invoice is owed.</summary>
[ProtoContract, Guid("e2aff874-164b-4c24-ba33-eda04fc340e7")]
public class LatePaymentFee : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public Guid? SalesInvoice;
    [ProtoMember(4)] public decimal Amount;

    public override string GetReference() => null;

    public override string GetDescriptionOrNull() => null;

    /// <summary>
    /// Debits the customer's receivable, allocated to the invoice, and credits the late payment
    /// fees income with the fee. The income line is the balancing one: the fee's own figure,
    /// which lists show reversed as a positive amount.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var customer = database.SingleOrDefault<Model.Customer>(Customer);
        var posting = new Posting(database, this, Date, customer?.Currency);
        posting.Add(AccountKeys.AccountsReceivable, Amount).SalesInvoice = database.SingleOrDefault<Model.SalesInvoice>(SalesInvoice);
        posting.Add(AccountKeys.LatePaymentFees, -Amount).IsBalancing = true;
        return posting.Finish(x =>
        {
            x.Customer = customer;
            x.Contact = customer?.Name;
        });
    }
}
