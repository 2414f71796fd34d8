namespace TwoAccountsWebdotNet.Model;

/// <summary>Someone, not an employee, who pays expenses for the business and claims them back.</summary>
[ProtoContract, Guid("a2896bea-96cf-4cf2-97f1-6ae889e50905")]
public class ExpenseClaimsPayer : NamedObject
{
}
