namespace TwoAccountsWebdotNet.Model;

/// <summary>The business's own details, one record a business (keyed by its type).</summary>
[ProtoContract, Guid("a5af77c7-bbc5-4400-b468-0ec2c633be68")]
public class BusinessDetails : Object
{
    [ProtoMember(1)] public string Name;
    [ProtoMember(2)] public string Address;
    /// <summary>The country whose localization (Localizations.Get) the business uses.</summary>
    [ProtoMember(3)] public string Country;
    [ProtoMember(4)] public Dictionary<Guid, string> CustomFields;
}
