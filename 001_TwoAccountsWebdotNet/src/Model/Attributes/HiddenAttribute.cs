namespace TwoAccountsWebdotNet.Model.Attributes;

/// <summary>A field of a record that its view page does not show.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class HiddenAttribute : Attribute
{
}
