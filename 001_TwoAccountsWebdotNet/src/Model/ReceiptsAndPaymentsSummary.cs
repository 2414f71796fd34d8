namespace TwoAccountsWebdotNet.Model;

/// <summary>A receipts and payments summary report: the cash received and paid by account, with the cash held at each end, a column a period.</summary>
[ProtoContract, Guid("9ada3cb4-a219-4d1b-b5ad-de7649e18236")]
public class ReceiptsAndPaymentsSummary : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Period[] Periods;
    [ProtoMember(4)] public bool AccountCodes;
    [ProtoMember(5)] public bool ExcludeZeroBalances;
    [ProtoMember(6)] public string Footer;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
    }
}
