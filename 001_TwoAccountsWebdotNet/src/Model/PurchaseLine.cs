namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// A line of a purchase invoice or debit note: the same fields on each, so that one document
/// copies into another. Not a contract itself: Object.MapBaseFields adds these members to each
/// document's Line contract.
/// </summary>
public abstract class PurchaseLine : ITransactionLine
{
#pragma warning disable PBN0009
    /// <summary>The expense or asset account; none takes the item's.</summary>
    [ProtoMember(1)] public Guid? Account;
    [ProtoMember(2)] public Guid? Item;
    [ProtoMember(3)] public string LineDescription;
    /// <summary>None is a quantity of one.</summary>
    [ProtoMember(4)] public decimal? Qty;
    [ProtoMember(5)] public decimal PurchaseUnitPrice;
    [ProtoMember(6)] public decimal DiscountPercentage;
    [ProtoMember(7)] public decimal DiscountAmount;
    [ProtoMember(8)] public Guid? TaxCode;
    [ProtoMember(9)] public Guid? Division;
    [ProtoMember(10)] public Guid? Project;
    [ProtoMember(11)] public Dictionary<Guid, string> CustomFields;
#pragma warning restore PBN0009

    public string GetLineDescription(Transaction transaction) => LineDescription;

    public decimal? GetUnitPrice(Transaction transaction) => PurchaseUnitPrice;

    public Dictionary<Guid, string> GetCustomFields() => CustomFields;

    /// <summary>The line as it posts: quantity times unit price, less the discounts, in the document's currency.</summary>
    internal PostedLine ToPostedLine(Currency currency)
    {
        var amount = currency.Round((Qty ?? 1) * PurchaseUnitPrice);
        amount -= currency.Round(amount * DiscountPercentage / 100) + DiscountAmount;
        return new PostedLine(this, Account, Qty, amount, Item, TaxCode, Division, Project);
    }
}
