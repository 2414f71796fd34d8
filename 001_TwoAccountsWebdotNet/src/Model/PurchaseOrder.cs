using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b0f66cbe-0522-40a2-80c1-1917ae4d27d5")]
public class PurchaseOrder : Transaction
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(2)] public CustomFields CustomFields;
    [ProtoMember(3)] public DateTime Date;
    [ProtoMember(4)] public string Reference;
    [ProtoMember(5)] public string Description;
    [ProtoMember(6)] public Guid? Supplier;
    [ProtoMember(7)] public Line[] Lines;
    [ProtoMember(8)] public bool AmountsIncludeTax;
    [ProtoMember(9)] public bool HasLineNumber;
    [ProtoMember(10)] public bool ShowTaxAmountColumn;
    [ProtoMember(11)] public bool TotalAmountInWords;
    [ProtoMember(12)] public bool HasPurchaseOrderCustomTitle;
    [ProtoMember(13)] public string PurchaseOrderCustomTitle;
    [ProtoMember(14)] public bool HasPurchaseOrderCustomTheme;
    [ProtoMember(15)] public Guid? PurchaseOrderCustomTheme;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }

    public string GetCodeAndName() => GetReference();

    public override string GetReference() => Reference;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    public override bool IsGeneralLedgerTransaction() => false;

    internal override bool IsInGeneralLedger => false;

    /// <summary>
    /// What the order would post as a purchase invoice. Its lines' positive quantities are what is
    /// ordered: goods receipts for the order post the same items negative, so the sum is what is
    /// left to receive. The quantities are not repeated on the tax lines.
    /// </summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var supplier = database.SingleOrDefault<Supplier>(Supplier);
        var posting = new Posting(database, this, Date, supplier?.Currency);
        var total = posting.AddLines((Lines ?? []).Where(x => x != null).Select(x => x.ToPostedLine(posting.Currency)), AmountsIncludeTax, 1, taxLinesCarryQty: false);
        posting.Add(AccountKeys.AccountsPayable, -total).IsBalancing = true;
        return posting.Finish(x =>
        {
            x.Supplier = supplier;
            x.Contact = supplier?.Name;
            x.PurchaseOrderAsTransaction = x.PurchaseOrder = this;
        });
    }
}
