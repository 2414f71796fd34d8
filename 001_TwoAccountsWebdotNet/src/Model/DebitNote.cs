namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("08e0f3dc-0bbb-48df-9acf-9619fdcb5e79")]
public class DebitNote : Object
{
    [ProtoMember(1)] public Guid? Supplier;
    [ProtoMember(2)] public DateTime IssueDate;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
    [ProtoMember(5)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(6)] public CustomFields CustomFields;
    [ProtoMember(7)] public Line[] Lines;

    [ProtoContract]
    public class Line : PurchaseLine
    {
    }
}
