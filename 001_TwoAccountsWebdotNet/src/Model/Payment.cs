using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Model.Master;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("49ab2875-c85a-4594-8473-8097605835e8")]
public class Payment : Transaction, IForeignCurrencyTransaction
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? PaidFrom;
    [ProtoMember(5)] public PayerPayeeType Payee;
    [ProtoMember(6)] public Guid? Customer;
    [ProtoMember(7)] public Guid? Supplier;
    /// <summary>The name of a miscellaneous payee.</summary>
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
    [ProtoMember(19)] public Guid? PaymentCustomTheme;
    [ProtoMember(20)] public bool HasPaymentCustomTitle;
    [ProtoMember(21)] public string PaymentCustomTitle;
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
    Guid? IForeignCurrencyTransaction.Currency => PaidFrom;
    DateTime IForeignCurrencyTransaction.Date => Date;

    public override string GetReference() => Reference;

    public override string TransactionTitle => HasPaymentCustomTitle ? PaymentCustomTitle : null;

    public override string GetDescriptionOrNull() => string.IsNullOrWhiteSpace(Description) ? null : Description;

    /// <summary>Credits the bank account it is paid from with the total (the balancing line) and debits each line's account net of tax, and the tax accounts with the tax.</summary>
    public override GeneralLedgerTransaction[] GetGeneralLedgerTransactions(Database database)
    {
        var bank = database.SingleOrDefault<BankOrCashAccount>(PaidFrom);
        var customer = Payee == PayerPayeeType.Customer ? database.SingleOrDefault<Model.Customer>(Customer) : null;
        var supplier = Payee == PayerPayeeType.Supplier ? database.SingleOrDefault<Model.Supplier>(Supplier) : null;
        var posting = new Posting(database, this, Date, bank?.Currency, ExchangeRate, ExchangeRateIsInverse);
        posting.AddBankLines(bank, Lines, !AmountsAreTaxExclusive, 1);
        return posting.Finish(x =>
        {
            x.Payment = this;
            x.Customer ??= customer;
            x.Supplier ??= supplier;
            x.Contact = customer?.Name ?? supplier?.Name ?? Contact;
        });
    }
}
