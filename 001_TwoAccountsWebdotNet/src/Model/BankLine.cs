namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A line of a receipt or a payment: the same fields on each, so that one copies into the other.
/// Not a contract itself: Object.MapBaseFields adds these members to each Line contract.
/// </summary>
public abstract class BankLine : ITransactionLine
{
#pragma warning disable PBN0009
    /// <summary>None is the suspense account: the line is uncategorized.</summary>
    [ProtoMember(1)] public Guid? Account;
    [ProtoMember(2)] public Guid? Item;
    [ProtoMember(3)] public string LineDescription;
    [ProtoMember(4)] public decimal? Qty;
    /// <summary>The line's amount; the unit price when the document has a unit price column.</summary>
    [ProtoMember(5)] public decimal Amount;
    [ProtoMember(6)] public Guid? TaxCode;
    [ProtoMember(7)] public Guid? AccountsReceivableCustomer;
    /// <summary>The invoice a receivable line settles; with none, the customer's oldest open invoices.</summary>
    [ProtoMember(8)] public Guid? AccountsReceivableSalesInvoice;
    [ProtoMember(9)] public Guid? AccountsPayableSupplier;
    [ProtoMember(10)] public Guid? AccountsPayablePurchaseInvoice;
    [ProtoMember(11)] public Guid? Division;
    [ProtoMember(12)] public Guid? Project;
    [ProtoMember(13)] public Dictionary<Guid, string> CustomFields;
    /// <summary>The asset or investment a line on its control account buys or sells (an investment's quantity in Qty, negative when sold).</summary>
    [ProtoMember(14)] public Guid? FixedAsset;
    [ProtoMember(15)] public Guid? IntangibleAsset;
    [ProtoMember(16)] public Guid? Investment;
    /// <summary>The capital account a line on the capital accounts account belongs to.</summary>
    [ProtoMember(17)] public Guid? CapitalAccount;
    /// <summary>The employee a line on the employee clearing account pays (or is paid by).</summary>
    [ProtoMember(18)] public Guid? Employee;
    /// <summary>The subaccount (SubAccount) of the capital account a line on the capital accounts account moves.</summary>
    [ProtoMember(19)] public Guid? CapitalSubaccount;
    /// <summary>The expense claims payer a line on the expense claims account pays (or is paid by).</summary>
    [ProtoMember(20)] public Guid? ExpenseClaimsPayer;
#pragma warning restore PBN0009

    public string GetLineDescription(Transaction transaction) => LineDescription;

    public decimal? GetUnitPrice(Transaction transaction) => HasUnitPrice(transaction) ? Amount : null;

    public Dictionary<Guid, string> GetCustomFields() => CustomFields;

    static bool HasUnitPrice(Transaction transaction) => transaction is Receipt { UnitPriceColumn: true } or Payment { UnitPriceColumn: true };

    internal PostedLine ToPostedLine(Transaction transaction, Currency currency) =>
        new(this, Account, Qty, HasUnitPrice(transaction) ? currency.Round((Qty ?? 1) * Amount) : Amount, Item, TaxCode, Division, Project);
}
