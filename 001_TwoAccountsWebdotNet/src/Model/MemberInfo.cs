namespace TwoAccountsWebdotNet.Model;

/// <summary>A field of a ledger line (or of the record it names) a custom report picks, kept by its name.</summary>
[ProtoContract]
public class MemberInfo
{
    [ProtoMember(1)] public string Name;

    public MemberInfo() { }

    /// <summary>None (a field that was not found) keeps no name.</summary>
    public MemberInfo(System.Reflection.MemberInfo member) => Name = member?.Name;
}
