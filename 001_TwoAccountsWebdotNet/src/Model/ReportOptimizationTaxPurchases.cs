namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that keeps only the lines of purchases among those with a tax code.</summary>
[Guid("f8185208-6df8-41ad-b52d-7c710a418ae2")]
public sealed class ReportOptimizationTaxPurchases;
