namespace TwoAccountsWebdotNet.Model;

/// <summary>An employer contribution item of payslips (pension): the expense is debited, what is owed for it credited.</summary>
[ProtoContract, Guid("b5a4d2c1-9e8f-4a7b-8c6d-3f2e1a0b9c47")]
public class PayslipContributionItem : NamedObject
{
    [ProtoMember(1)] public Guid? ExpenseAccount;
    [ProtoMember(2)] public Guid? LiabilityAccount;
}
