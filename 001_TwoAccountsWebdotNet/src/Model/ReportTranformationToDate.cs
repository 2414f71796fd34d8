namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that writes the last date of the period.</summary>
[Guid("36d00a80-0ad3-4ffa-b7b5-62bd47a4b25c")]
public sealed class ReportTranformationToDate;
