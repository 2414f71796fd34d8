namespace TwoAccountsWebdotNet.Model;

/// <summary>The definition of a custom field: the record types it applies to, and how it shows.</summary>
public interface ICustomField
{
    Guid Key { get; }
    string Name { get; }
    bool Contains(Type type);
}
