namespace TwoAccountsWebdotNet.Model;

/// <summary>A capital accounts summary report: each capital account's opening balance, movements by subaccount and closing balance over a period.</summary>
[ProtoContract, Guid("d24c57e9-bb53-4062-a38c-885027520ef9")]
public class CapitalAccountsSummary : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public DateTime FromDate;
    [ProtoMember(4)] public DateTime ToDate;
    [ProtoMember(5)] public Enums.Rounding Rounding;
    [ProtoMember(6)] public bool ReverseSigns;
    [ProtoMember(7)] public bool ExcludeZeroBalances;
    [ProtoMember(8)] public string Footer;
}
