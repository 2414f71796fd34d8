namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved intangible asset summary: each asset's cost and accumulated amortization at the start of the period, their movements in it and at its end.</summary>
[ProtoContract, Guid("5279553a-439d-41b5-bea5-ab906eceb2e7")]
public class IntangibleAssetSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
