namespace TwoAccountsWebdotNet.Model;

/// <summary>The definition of a custom field: the record types it applies to, and how it shows.</summary>
public interface ICustomField
{
    Guid Key { get; }
    string Name { get; }
    bool Contains(Type type);
    int Position { get; }
    /// <summary>Whether the field is printed on the record's view.</summary>
    bool DisplayOnView { get; }
    /// <summary>Whether the view prints it with the fields at the top rather than below the lines.</summary>
    bool ShowAtTheTop { get; }
}
