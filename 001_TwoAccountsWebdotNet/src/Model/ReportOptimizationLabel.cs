namespace TwoAccountsWebdotNet.Model;

/// <summary>A figure of a report optimization that writes its name as it is.</summary>
[ProtoContract, Guid("f5ef2369-f7c5-4b16-98b2-6d7a069bb2fb")]
public class ReportOptimizationLabel : NamedObject
{
}
