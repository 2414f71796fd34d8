namespace TwoAccountsWebdotNet.Model;

/// <summary>The period of the customer statements of transactions, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("b283bdbb-85d1-4295-8b7e-b9f1ed81fa2b")]
public class CustomerStatementsTransactions : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    /// <summary>The end of the period; none is today.</summary>
    [ProtoMember(2)] public DateTime? ToDate;
    [ProtoMember(3)] public Guid? Theme;

    public DateTime GetToDate() => ToDate ?? DateTime.Today;
}
