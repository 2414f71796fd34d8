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

    [ProtoContract]
    public class Component
    {
        [ProtoMember(1)] public string Name;
        [ProtoMember(2)] public decimal ComponentRate;
    }
}
