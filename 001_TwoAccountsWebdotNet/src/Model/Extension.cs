namespace TwoAccountsWebdotNet.Model;

/// <summary>An extension of the program, added by an administrator (Settings, Extensions).</summary>
[ProtoContract, Guid("abb3f2db-97e1-40b5-bfe0-867567be7bdf")]
public class Extension : NamedObject
{
    [ProtoMember(1)] public bool Inactive;
}
