namespace TwoAccountsWebdotNet.Model;

/// <summary>A record that holds values of custom fields: those of the typed kinds, and those of the classic CustomField by key as text.</summary>
public interface ICustomFields
{
    CustomFields CustomFields { get; }
    Dictionary<Guid, string> ClassicCustomFields { get; }
}
