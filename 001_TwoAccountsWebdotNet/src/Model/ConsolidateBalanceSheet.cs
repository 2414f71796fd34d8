namespace TwoAccountsWebdotNet.Model;

/// <summary>A balance sheet a column a division (or the whole business) at a date, with their sum and the eliminations that balance each division.</summary>
[ProtoContract, Guid("85948482-0edf-44ae-a120-d2cfe8e42029")]
public class ConsolidateBalanceSheet : Object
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
