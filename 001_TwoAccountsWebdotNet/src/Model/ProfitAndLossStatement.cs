namespace TwoAccountsWebdotNet.Model;

/// <summary>A profit and loss statement report, a column a period.</summary>
[ProtoContract, Guid("ac9255e7-edff-4b7e-a09d-3e546e35cb67")]
public class ProfitAndLossStatement : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Period[] Periods;
    [ProtoMember(4)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(5)] public Enums.Rounding Rounding;
    [ProtoMember(6)] public bool AccountCodes;
    [ProtoMember(7)] public bool ExcludeZeroBalances;
    /// <summary>The groups shown as one line, their total.</summary>
    [ProtoMember(8)] public Guid[] GroupsToCollapse;
    [ProtoMember(9)] public string Footer;

    /// <summary>A column: from FromDate to ToDate, of one division or all.</summary>
    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
        [ProtoMember(4)] public Guid? Division;
    }
}
