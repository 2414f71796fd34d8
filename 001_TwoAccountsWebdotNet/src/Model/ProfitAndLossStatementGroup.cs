namespace TwoAccountsWebdotNet.Model;

/// <summary>A group of profit and loss accounts; an expense group is shown as a deduction.</summary>
[ProtoContract, Guid("612f10f8-1c52-4e72-9afc-b84ac28eed7f")]
public class ProfitAndLossStatementGroup : NamedObject
{
    [ProtoMember(1)] public Guid? Group;
    [ProtoMember(2)] public bool IsExpenseGroup;
}
