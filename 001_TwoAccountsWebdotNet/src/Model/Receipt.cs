using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("9f3dffeb-40f2-4814-9d99-5ac1cac46209")]
public class Receipt : Transaction, IForeignCurrencyTransaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? ReceivedIn;
    [ProtoMember(5)] public PayerPayeeType PaidBy;
    [ProtoMember(6)] public Guid? Customer;
    [ProtoMember(7)] public Guid? Supplier;
    /// <summary>The name of a miscellaneous payer.</summary>
    [ProtoMember(8)] public string Contact;
    [ProtoMember(9)] public Line[] Lines;
    [ProtoMember(10)] public bool AmountsAreTaxExclusive;
    [ProtoMember(11)] public BankAccountClearStatus Cleared;
    [ProtoMember(12)] public bool QuantityColumn;
    [ProtoMember(13)] public bool UnitPriceColumn;
    [ProtoMember(14)] public bool HasLineDescription;
    [ProtoMember(15)] public bool HasLineNumber;
    [ProtoMember(16)] public bool ShowTaxAmountColumn;
    [ProtoMember(17)] public bool TotalAmountInWords;
    [ProtoMember(18)] public bool CustomTheme;
    [ProtoMember(19)] public Guid? ReceiptCustomTheme;
    [ProtoMember(20)] public bool HasReceiptCustomTitle;
    [ProtoMember(21)] public string ReceiptCustomTitle;
    [ProtoMember(22)] public CustomFields CustomFields;
    /// <summary>Base currency for one unit of the bank account's currency (the inverse when ExchangeRateIsInverse); 0 is 1.</summary>
    [ProtoMember(23)] public decimal ExchangeRate;
    [ProtoMember(24)] public bool ExchangeRateIsInverse;

    [ProtoContract]
    public class Line : BankLine
    {
    }

    /// <summary>Whether a line has no account yet (it sits in suspense).</summary>
    public bool IsUncategorized() => (Lines ?? []).Any(x => x != null && x.Item == null && (x.Account == null || x.Account == AccountKeys.Suspense));

    // In the currency of the bank or cash account.
    Guid? IForeignCurrencyTransaction.Currency => ReceivedIn;
    DateTime IForeignCurrencyTransaction.Date => Date;

    public override string GetReference() => Reference;

    public override string TransactionTitle => HasReceiptCustomTitle ? ReceiptCustomTitle : null;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>Debits the bank account it is received in with the total (the balancing line) and credits each line's account net of tax, and the tax accounts with the tax.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var bank = database.SingleOrDefault<BankOrCashAccount>(ReceivedIn);
        var customer = PaidBy == PayerPayeeType.Customer ? database.SingleOrDefault<Model.Customer>(Customer) : null;
        var supplier = PaidBy == PayerPayeeType.Supplier ? database.SingleOrDefault<Model.Supplier>(Supplier) : null;
        var posting = new Posting(database, this, Date, bank?.Currency, ExchangeRate, ExchangeRateIsInverse);
        posting.AddBankLines(bank, Lines, !AmountsAreTaxExclusive, -1);
        return posting.Finish(x =>
        {
            x.Receipt = this;
            x.Customer ??= customer;
            x.Supplier ??= supplier;
            x.Contact = customer?.Name ?? supplier?.Name ?? Contact;
        });
    }
}
