namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.1, the purchase register: what came in and went out of one item between two dates.</summary>
[ProtoContract, Guid("4ef51ab9-8b07-4adf-81ae-42de8952f222")]
public class Mushak61 : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Item;
    [ProtoMember(4)] public string Description;
}
