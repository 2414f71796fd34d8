namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.2.1, the purchase and sales register of one item between two dates.</summary>
[ProtoContract, Guid("eaff2f1f-c3d1-42bf-b109-1b4826da2d16")]
public class Mushak621 : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Item;
    [ProtoMember(4)] public string Description;
}
