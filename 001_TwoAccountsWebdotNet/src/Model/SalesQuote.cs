namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("14bf9092-4ee4-4afc-aedc-f1f1f7912244")]
public class SalesQuote : Object
{
    [ProtoMember(1)] public bool HasSalesQuoteCustomTitle;
    [ProtoMember(2)] public string SalesQuoteCustomTitle;
    [ProtoMember(3)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
