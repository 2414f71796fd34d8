namespace TwoAccountsWebdotNet.Model;

/// <summary>The period of the supplier statements of transactions, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("cfccc16a-3671-4175-8fca-936246407bed")]
public class SupplierStatementsTransactions : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    /// <summary>The end of the period; none is today.</summary>
    [ProtoMember(2)] public DateTime? ToDate;
    [ProtoMember(3)] public Guid? Theme;

    public DateTime GetToDate() => ToDate ?? DateTime.Today;
}
