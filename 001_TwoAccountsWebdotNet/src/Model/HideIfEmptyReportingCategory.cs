namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that hides the row when it is empty or zero.</summary>
[Guid("9d58e3ee-8082-4b4e-941f-1d2d5ec1df4b")]
public sealed class HideIfEmptyReportingCategory;
