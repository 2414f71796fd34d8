namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved ABC analysis of the inventory: items ranked by cost in the period, class A up to ClassAPercentage of the total, class B the next ClassBPercentage, class C the rest.</summary>
[ProtoContract, Guid("613f0481-7be1-4e9e-8fdb-1eb69750341e")]
public class InventoryABCAnalysis : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public decimal ClassAPercentage;
    [ProtoMember(5)] public decimal ClassBPercentage;
}
