namespace TwoAccountsWebdotNet.Model.Attributes;

/// <summary>A field of a record that the list of its records (NakedTable) shows as a column.</summary>
[AttributeUsage(AttributeTargets.Field)]
public sealed class TableColumnAttribute : Attribute
{
}
