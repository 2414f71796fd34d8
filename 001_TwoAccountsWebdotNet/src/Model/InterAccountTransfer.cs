using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

/// <summary>Money moved from one bank or cash account to another: CreditAmount leaves PaidFrom, DebitAmount reaches ReceivedIn.</summary>
[ProtoContract, Guid("56643dfc-11aa-4b39-859c-e011034ba86b")]
public class InterAccountTransfer : Transaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? PaidFrom;
    [ProtoMember(5)] public decimal CreditAmount;
    [ProtoMember(6)] public Guid? ReceivedIn;
    [ProtoMember(7)] public decimal DebitAmount;
    [ProtoMember(8)] public bool CustomTheme;
    [ProtoMember(9)] public Guid? Theme;
    /// <summary>The footers (InterAccountTransferFooter keys) printed on the transfer when HasInterAccountTransferFooters.</summary>
    [ProtoMember(10)] public bool HasInterAccountTransferFooters;
    [ProtoMember(11)] public Guid[] InterAccountTransferFooters;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Credits the paying account with CreditAmount and debits the receiving one with the same. When
    /// the two accounts are in different currencies the receiving one gets DebitAmount, in its
    /// currency, for the base value of what left the other.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var paidFrom = database.SingleOrDefault<BankOrCashAccount>(PaidFrom);
        var receivedIn = database.SingleOrDefault<BankOrCashAccount>(ReceivedIn);
        var posting = new Posting(database, this, Date, paidFrom?.Currency);
        posting.Add(AccountKeys.CashAtBank, -CreditAmount).BankAccount = paidFrom;
        var received = posting.Add(AccountKeys.CashAtBank, CreditAmount);
        received.BankAccount = receivedIn;
        if (paidFrom?.Currency != receivedIn?.Currency)
            (received.AccountAmount, received.AccountCurrency) = (DebitAmount, new Query.CurrencyProvider(database).Get(receivedIn?.Currency));
        return posting.Finish(_ => { });
    }
}
