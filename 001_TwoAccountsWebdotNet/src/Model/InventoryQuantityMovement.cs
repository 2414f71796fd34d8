namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved inventory quantity summary: each item's opening quantity, its movements in the period by kind of document and its closing quantity.</summary>
[ProtoContract, Guid("b48602c7-77aa-41af-b4f8-0a534611535e")]
public class InventoryQuantityMovement : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public bool ExcludeItemsWithNoMovement;
}
