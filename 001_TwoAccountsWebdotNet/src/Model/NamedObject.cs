namespace TwoAccountsWebdotNet.Model;

public abstract class NamedObject : Object
{
    // Not a contract itself: Object.MapBaseFields adds this member to each record's contract.
#pragma warning disable PBN0009
    [ProtoMember(1002)] public string Name;
#pragma warning restore PBN0009
}
