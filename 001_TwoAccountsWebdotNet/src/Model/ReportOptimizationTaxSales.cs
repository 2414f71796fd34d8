namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that keeps only the lines of sales among those with a tax code.</summary>
[Guid("7bebcea0-9868-4c17-9339-7dc8bd0e6f4c")]
public sealed class ReportOptimizationTaxSales;
