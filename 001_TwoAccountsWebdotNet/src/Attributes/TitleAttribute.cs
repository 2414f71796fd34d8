namespace TwoAccountsWebdotNet.Attributes;

/// <summary>The title of a page as the names of its parts in Globalization.Strings, e.g. ("InventoryItems", "QtyOnHand").</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class TitleAttribute(params string[] names) : Attribute
{
    public string[] Names { get; } = names;
}
