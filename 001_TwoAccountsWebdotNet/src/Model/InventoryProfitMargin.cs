namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved inventory profit margin report: each item's sales, cost of sales, profit and margin in the period.</summary>
[ProtoContract, Guid("63e1f327-2997-4540-ad65-31c25fc97865")]
public class InventoryProfitMargin : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
