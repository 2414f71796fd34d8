namespace TwoAccountsWebdotNet.Attributes;

/// <summary>Marks a list page whose columns the guides describe (a documentation marker; nothing reads it).</summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class ColumnsAttribute : Attribute
{
}
