namespace TwoAccountsWebdotNet.Model;

/// <summary>Mushak 6.2, the sales register: what was made or bought and sold of one item between two dates.</summary>
[ProtoContract, Guid("2e3ca520-989e-41be-8156-f2b5d5de5bab")]
public class Mushak62 : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Item;
    [ProtoMember(4)] public string Description;
}
