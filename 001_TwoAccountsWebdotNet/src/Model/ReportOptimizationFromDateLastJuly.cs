namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that starts the period on the last 1 July on or before its end.</summary>
[Guid("361e7935-b280-42f9-8bfb-f96ca0c2aea6")]
public sealed class ReportOptimizationFromDateLastJuly;
