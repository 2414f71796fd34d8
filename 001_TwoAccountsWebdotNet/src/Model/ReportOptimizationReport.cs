namespace TwoAccountsWebdotNet.Model;

/// <summary>A report of a report optimization (ReportOptimization2) over a period, on an accounting basis, for an employee.</summary>
[ProtoContract, Guid("32a7b37a-01b9-4cf2-b71c-0a64ccf1da16")]
public class ReportOptimizationReport : Object
{
    [ProtoMember(1)] public Guid ReportOptimization;
    [ProtoMember(2)] public DateTime FromDate;
    [ProtoMember(3)] public DateTime ToDate;
    [ProtoMember(4)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(5)] public Guid? Employee;
    [ProtoMember(6)] public string Description;
}
