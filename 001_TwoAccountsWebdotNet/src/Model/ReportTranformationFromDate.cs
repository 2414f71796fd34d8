namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the first date of the period.</summary>
[Guid("8b755999-6a91-4a84-903c-23fe876cf5f5")]
public sealed class ReportTranformationFromDate;
