namespace TwoAccountsWebdotNet.Model;

/// <summary>The values a record holds for the custom fields defined for its type, by the key of the definition.</summary>
[ProtoContract]
public class CustomFields
{
    [ProtoMember(1)] public Dictionary<Guid, string> Strings;
    [ProtoMember(2)] public Dictionary<Guid, decimal> Decimals;
    [ProtoMember(3)] public Dictionary<Guid, DateTime> Dates;
    [ProtoMember(4)] public Dictionary<Guid, string[]> StringArrays;
    [ProtoMember(5)] public Dictionary<Guid, bool> Booleans;

    /// <summary>Whether the record holds a text for the field of that key (a first-kind CustomField's value).</summary>
    public bool ContainsKey(Guid key) => Strings?.ContainsKey(key) == true;

    /// <summary>The text the record holds for the field of that key.</summary>
    public string this[Guid key] => Strings[key];

    /// <summary>The value of a field (string, decimal, DateTime or string[]), or null when the record has none.</summary>
    public object GetValue(ICustomField field) =>
        Strings?.GetValueOrDefault(field.Key) ?? (object)(Decimals?.TryGetValue(field.Key, out var number) == true ? number
        : Dates?.TryGetValue(field.Key, out var date) == true ? date : StringArrays?.GetValueOrDefault(field.Key));
}
