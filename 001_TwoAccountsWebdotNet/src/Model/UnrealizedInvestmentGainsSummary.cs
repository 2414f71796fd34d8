namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved summary of each investment's unrealized gains at the start of the period, the revaluations in it and at its end.</summary>
[ProtoContract, Guid("57466302-81bb-44cf-a408-0ab9f0bb066a")]
public class UnrealizedInvestmentGainsSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
}
