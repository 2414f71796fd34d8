namespace TwoAccountsWebdotNet.Model;

/// <summary>A saved inventory value summary: each item's quantity and value at the start of the period, what came in and went out in it, and at its end.</summary>
[ProtoContract, Guid("db7e9bec-453b-4cd2-990a-4832b3c28d47")]
public class InventoryValueSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
