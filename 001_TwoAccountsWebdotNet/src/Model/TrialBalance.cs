namespace TwoAccountsWebdotNet.Model;

/// <summary>A trial balance report: the balances of every account, a column pair (debit, credit) a period.</summary>
[ProtoContract, Guid("86556b7c-5278-4da3-8a05-ef695c113721")]
public class TrialBalance : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Period[] Periods;
    [ProtoMember(4)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(5)] public bool AccountCodes;
    [ProtoMember(6)] public bool ExcludeZeroBalances;

    /// <summary>A column: profit and loss from FromDate to ToDate, balance sheet at ToDate, of one division or all.</summary>
    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
        [ProtoMember(3)] public string ColumnName;
        [ProtoMember(4)] public Guid? Division;
    }
}
