namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("c7548b1e-a609-40e0-8b1b-928e0bd0cc03")]
public class PurchaseInvoice : Object
{
    [ProtoMember(1)] public Guid? Supplier;
    [ProtoMember(2)] public DateTime IssueDate;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
    [ProtoMember(5)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(6)] public CustomFields CustomFields;
}
