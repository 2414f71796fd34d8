namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("cb49acf4-f3bb-4062-9997-db9b8673d0ed")]
public class ExpenseClaim : Object
{
    [ProtoMember(1)] public Line[] Lines;
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines2;
    [ProtoMember(4)] public DateTime Date;
    [ProtoMember(5)] public Guid? Currency;
    [ProtoMember(6)] public decimal ExchangeRate;
    [ProtoMember(7)] public bool ExchangeRateIsInverse;

    [ProtoContract]
    public class Line
    {
    }
}
