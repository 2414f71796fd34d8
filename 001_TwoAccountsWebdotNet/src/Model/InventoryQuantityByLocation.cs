namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved report of each item's quantity at each inventory location on a date: the locations that hold any, or those chosen (CustomInventoryLocations).</summary>
[ProtoContract, Guid("4f8e995e-3926-4e68-81fb-217223549e41")]
public class InventoryQuantityByLocation : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public bool CustomInventoryLocations;
    [ProtoMember(4)] public Guid[] InventoryLocations;
}
