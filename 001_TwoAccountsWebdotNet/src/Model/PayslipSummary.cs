namespace TwoAccountsWebdotNet.Model;

/// <summary>A payslip summary report: each employee's gross pay, deductions, net pay and contributions over a period.</summary>
[ProtoContract, Guid("e56533a2-4191-4ad9-9cec-818468735a73")]
public class PayslipSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
    [ProtoMember(3)] public string Description;
}
