namespace TwoAccountsWebdotNet.Model;

/// <summary>A payslip issued again and again: the one to issue next, copied into a new payslip on its date.</summary>
[ProtoContract, Guid("788cb3d6-1679-4b05-a15c-e15b5f8a4a20")]
public class RecurringPayslip : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? employee;
    [ProtoMember(3)] public decimal ExchangeRate;
    [ProtoMember(4)] public bool ExchangeRateIsInverse;
}
