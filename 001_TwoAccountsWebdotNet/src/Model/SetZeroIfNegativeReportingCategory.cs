namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that shows zero instead of a negative sum (and no link to its lines).</summary>
[Guid("cc7e2f38-c259-471b-9f5f-8e501e17af4a")]
public sealed class SetZeroIfNegativeReportingCategory;
