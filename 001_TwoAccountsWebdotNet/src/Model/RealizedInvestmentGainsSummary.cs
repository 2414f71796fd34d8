namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved summary of the gains realized on the investments sold in the period.</summary>
[ProtoContract, Guid("6f3abbd8-a0b2-40c4-adf4-37c9b1d0fd3b")]
public class RealizedInvestmentGainsSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
}
