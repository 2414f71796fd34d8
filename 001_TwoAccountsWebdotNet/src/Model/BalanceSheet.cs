namespace TwoAccountsWebdotNet.Model;

/// <summary>A balance sheet report, a column a date.</summary>
[ProtoContract, Guid("91adc464-d2ed-437c-ba32-36793452b451")]
public class BalanceSheet : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Period[] Periods;
    [ProtoMember(4)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(5)] public Enums.BalanceSheetLayout Layout;
    [ProtoMember(6)] public Enums.Rounding Rounding;
    [ProtoMember(7)] public bool AccountCodes;
    [ProtoMember(8)] public bool ExcludeZeroBalances;
    /// <summary>The groups shown as one line, their total.</summary>
    [ProtoMember(9)] public Guid[] GroupsToCollapse;
    [ProtoMember(10)] public string Footer;

    /// <summary>A column: the balances at Date, of one division or all.</summary>
    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime Date;
        [ProtoMember(2)] public string ColumnName;
        [ProtoMember(3)] public Guid? Division;
    }
}
