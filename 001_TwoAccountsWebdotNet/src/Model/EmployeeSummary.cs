namespace TwoAccountsWebdotNet.Model;

/// <summary>An employee summary report: what the payslips of one employee earned, deducted and contributed over a period, by item.</summary>
[ProtoContract, Guid("6caa0a45-d195-4bfc-957f-2c7437ee20ac")]
public class EmployeeSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public Guid? Employee;
    [ProtoMember(4)] public bool ExcludeZeroBalances;
}
