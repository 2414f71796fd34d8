namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("f5962e5f-04db-4a61-84f3-7689aac5871a")]
public class JournalEntry : Object
{
    [ProtoMember(1)] public Line[] Lines;
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
    [ProtoMember(3)] public DateTime Date;
    [ProtoMember(4)] public Guid? Currency;
    [ProtoMember(5)] public decimal ExchangeRate;
    [ProtoMember(6)] public bool ExchangeRateIsInverse;

    [ProtoContract]
    public class Line
    {
        [ProtoMember(1)] public Guid? Account;
    }
}
