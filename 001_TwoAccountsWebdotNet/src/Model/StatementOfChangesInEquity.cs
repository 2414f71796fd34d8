namespace TwoAccountsWebdotNet.Model;

/// <summary>The movements of each equity account over one or more periods, one column each.</summary>
[ProtoContract, Guid("8ebe2aec-c4ce-4742-8aa7-aa2ebfdf2244")]
public class StatementOfChangesInEquity : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public Period[] Periods;
    [ProtoMember(3)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(4)] public Enums.Rounding Rounding;
    [ProtoMember(5)] public bool ExcludeZeroBalances;
    [ProtoMember(6)] public string Description;
    [ProtoMember(7)] public string Footer;

    [ProtoContract]
    public class Period
    {
        /// <summary>The column's heading; none is the period's end date.</summary>
        [ProtoMember(1)] public string ColumnName;
        [ProtoMember(2)] public DateTime FromDate;
        [ProtoMember(3)] public DateTime ToDate;
    }
}
