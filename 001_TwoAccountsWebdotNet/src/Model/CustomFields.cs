namespace TwoAccountsWebdotNet.Model;

/// <summary>The values a record holds for the custom fields defined for its type, by the key of the definition.</summary>
[ProtoContract]
public class CustomFields
{
    [ProtoMember(1)] public Dictionary<Guid, string> Strings;
    [ProtoMember(2)] public Dictionary<Guid, decimal> Decimals;
    [ProtoMember(3)] public Dictionary<Guid, DateTime> Dates;
    [ProtoMember(4)] public Dictionary<Guid, string[]> StringArrays;
}
