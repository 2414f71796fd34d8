namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved fixed asset summary: each asset's cost and accumulated depreciation at the start of the period, their movements in it and at its end.</summary>
[ProtoContract, Guid("e541c9ad-3165-415e-b96f-9f6af6ea7145")]
public class FixedAssetSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
