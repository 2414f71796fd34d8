namespace TwoAccountsWebdotNet.Model;

/// <summary>An expense claims summary report: what each payer is owed at the start of a period, claimed and was paid in it, and is owed at its end.</summary>
[ProtoContract, Guid("4623f4a9-0260-4f8a-a592-f047f7aa4cf6")]
public class ExpenseClaimsSummary : Object
{
    [ProtoMember(1)] public DateTime FromDate;
    [ProtoMember(2)] public DateTime ToDate;
}
