namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of each account's opening balance, debits, credits and closing balance over a period.</summary>
[ProtoContract, Guid("26ac66d3-f2f3-4eb0-b8f4-8818f55b3bd6")]
public class GeneralLedgerSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public bool AccountCodes;
    [ProtoMember(5)] public bool ExcludeZeroBalances;
}
