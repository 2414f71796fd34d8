namespace TwoAccountsWebdotNet.Model;

/// <summary>The cash received and paid over one or more periods, one column each, by activity.</summary>
[ProtoContract, Guid("4cb6d32d-3688-4a1f-8ae4-d3487ddb25ab")]
public class CashFlowStatement : Object
{
    [ProtoMember(1)] public Period[] Periods;
    [ProtoMember(2)] public Enums.CashFlowStatementMethod Method;
    [ProtoMember(3)] public bool RoundDecimals;
    [ProtoMember(4)] public bool ExcludeZeroBalances;
    [ProtoMember(5)] public string Description;
    [ProtoMember(6)] public string Footer;

    [ProtoContract]
    public class Period
    {
        /// <summary>The column's heading; none is the period's end date.</summary>
        [ProtoMember(1)] public string ColumnName;
        [ProtoMember(2)] public DateTime FromDate;
        [ProtoMember(3)] public DateTime ToDate;
    }
}
