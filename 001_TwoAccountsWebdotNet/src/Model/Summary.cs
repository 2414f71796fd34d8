namespace TwoAccountsWebdotNet.Model;

/// <summary>How the Summary tab shows the balances, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("a4f522b3-dc20-4784-aabc-55551a442948")]
public class Summary : Object
{
    [ProtoMember(1)] public bool ShowBalancesForSpecifiedPeriod;
    [ProtoMember(2)] public DateTime FromDate;
    [ProtoMember(3)] public DateTime ToDate;
    [ProtoMember(4)] public bool ShowBalancesOnCashBasis;
    [ProtoMember(5)] public bool AccountCodes;
    [ProtoMember(6)] public bool ExcludeZeroBalances;
    /// <summary>The keys of the groups shown as their total alone.</summary>
    [ProtoMember(7)] public Guid[] GroupsToCollapse;
}
