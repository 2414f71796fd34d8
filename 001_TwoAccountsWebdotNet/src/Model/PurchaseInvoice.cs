using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("c7548b1e-a609-40e0-8b1b-928e0bd0cc03")]
public class PurchaseInvoice : Transaction
{
    [ProtoMember(1)] public Guid? Supplier;
    [ProtoMember(2)] public DateTime IssueDate;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
    [ProtoMember(5)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(6)] public CustomFields CustomFields;
    [ProtoMember(7)] public string Reference;
    [ProtoMember(8)] public string Description;
    /// <summary>None is due on the issue date.</summary>
    [ProtoMember(9)] public DateTime? DueDate;
    [ProtoMember(10)] public Line[] Lines;
    [ProtoMember(11)] public bool AmountsIncludeTax;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }

    public DateTime GetDueDate() => DueDate ?? IssueDate;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Debits each line's account net of tax and the tax accounts with the tax, and credits the
    /// supplier's payable with the total (the balancing line, allocated to this invoice).
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, IssueDate, supplier?.Currency, ExchangeRate, ExchangeRateIsInverse);
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, 1);
        var payable = posting.Add(AccountKeys.AccountsPayable, -total);
        payable.IsBalancing = true;
        payable.PurchaseInvoice = this;
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            x.Contact = supplier?.Name;
            x.PurchaseInvoiceAsTransaction = this;
        });
    }
}
