namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("583e899c-7ada-4f3e-82fa-a4a047e42819")]
public class TaxCode : NamedObject
{
    [ProtoMember(1)] public Enums.TaxRateType Type;
    [ProtoMember(2)] public Enums.TaxRate TaxRate;
    [ProtoMember(3)] public decimal Rate;
    [ProtoMember(4)] public Component[] Components;
    [ProtoMember(5)] public bool CustomSalesInvoiceTitle;
    [ProtoMember(6)] public string SalesInvoiceTitle;
    [ProtoMember(7)] public bool CustomCreditNoteTitle;
    [ProtoMember(8)] public string CreditNoteTitle;
    /// <summary>The account the tax goes to; none is the built-in tax payable account.</summary>
    [ProtoMember(9)] public Guid? Account;

    [ProtoContract]
    public class Component
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public decimal ComponentRate;
        /// <summary>The account this part of the tax goes to; none is the tax code's.</summary>
        [ProtoMember(3)] public Guid? Account;
    }

    /// <summary>The rates (percent) the tax is made of, each with the account it goes to.</summary>
    internal (string Name, decimal Rate, Guid Account)[] GetRates()
    {
        var account = Account ?? Master.AccountKeys.TaxPayable;
        if (Type == Enums.TaxRateType.MultipleRates)
            return (Components ?? []).Select(x => (x.Name, x.ComponentRate, x.Account ?? account)).ToArray();
        return TaxRate == Enums.TaxRate.ZeroRate ? [] : [(Name, Rate, account)];
    }
}
