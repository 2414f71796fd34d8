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
    [ProtoMember(12)] public Guid? PurchaseOrder;
    /// <summary>The order's number when no purchase order is linked.</summary>
    [ProtoMember(13)] public string OrderNumber;
    /// <summary>Marked closed by the user, whatever its balance (BatchOpenOrClosePurchaseInvoices lists where the two disagree).</summary>
    [ProtoMember(14)] public bool ClosedInvoice;
    [ProtoMember(15)] public bool HasLineNumber;
    [ProtoMember(16)] public bool ShowTaxAmountColumn;
    [ProtoMember(17)] public bool TotalAmountInWords;
    [ProtoMember(18)] public bool TotalAmountInBaseCurrency;
    [ProtoMember(19)] public bool HideBalanceDue;
    [ProtoMember(20)] public bool HasPurchaseInvoiceCustomTheme;
    [ProtoMember(21)] public Guid? PurchaseInvoiceCustomTheme;
    /// <summary>Tax withheld from what the supplier is paid, owed to the tax office instead (withholding tax payable).</summary>
    [ProtoMember(22)] public bool WithholdingTax;
    /// <summary>A percentage of the invoice total (WithholdingTaxPercentage) or a fixed amount (WithholdingTaxAmount).</summary>
    [ProtoMember(23)] public Enums.DiscountType WithholdingTaxType;
    [ProtoMember(24)] public decimal WithholdingTaxPercentage;
    [ProtoMember(25)] public decimal WithholdingTaxAmount;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }

    public DateTime GetDueDate() => DueDate ?? IssueDate;

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>
    /// Debits each line's account net of tax and the tax accounts with the tax, and credits the
    /// supplier's payable with the total (the balancing line, allocated to this invoice). Tax
    /// withheld moves that much of what is owed from the payable to withholding tax payable.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, IssueDate, supplier?.Currency, ExchangeRate, ExchangeRateIsInverse);
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, 1);
        var payable = posting.Add(AccountKeys.AccountsPayable, -total);
        payable.IsBalancing = true;
        payable.PurchaseInvoice = this;
        if (WithholdingTax)
        {
            var withheld = WithholdingTaxType == Enums.DiscountType.Percentage ? posting.Currency.Round(total * WithholdingTaxPercentage / 100) : WithholdingTaxAmount;
            posting.Add(AccountKeys.AccountsPayable, withheld).PurchaseInvoice = this;
            posting.Add(GetGuidByType(typeof(BalanceSheetWithholdingTaxPayableAccount)), -withheld);
        }
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            x.Contact = supplier?.Name;
            x.PurchaseInvoiceAsTransaction = this;
        });
    }
}
