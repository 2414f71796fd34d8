namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved depreciation worksheet: the depreciation of the period each fixed asset's method, life and salvage value give, against what depreciation entries posted.</summary>
[ProtoContract, Guid("e16d387f-e03a-48d5-9cd8-35ba1a4ff6be")]
public class DepreciationCalculationWorksheet : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
