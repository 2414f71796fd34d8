namespace TwoAccountsWebdotNet.Model;

/// <summary>A profit and loss statement of one period against what was budgeted for each account.</summary>
[ProtoContract, Guid("3de4258b-9a79-4fc4-b23d-604b1914a59b")]
public class ProfitAndLossStatementActualVsBudget : Object
{
    [ProtoMember(1)] public string Title;
    [ProtoMember(2)] public DateTime FromDate;
    [ProtoMember(3)] public DateTime ToDate;
    [ProtoMember(4)] public Enums.AccountingBasis AccountingMethod;
    [ProtoMember(5)] public Guid? Division;
    [ProtoMember(6)] public bool RoundDecimals;
    [ProtoMember(7)] public bool ExcludeZeroBalances;
    [ProtoMember(8)] public BudgetItem[] Lines;
    [ProtoMember(9)] public string Footer;

    /// <summary>The budget of an account, signed as the statement shows it: income positive, expenses negative.</summary>
    [ProtoContract]
    public class BudgetItem
    {
        [ProtoMember(1)] public Guid Account;
        [ProtoMember(2)] public decimal Amount;
    }
}
