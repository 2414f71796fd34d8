namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of report optimizations, named by the key of its type, that reverses the sign of the sum.</summary>
[Guid("7ceae9a4-87e4-4769-9cae-8312bf0b6e90")]
public sealed class ReverseSignReportingCategory;
