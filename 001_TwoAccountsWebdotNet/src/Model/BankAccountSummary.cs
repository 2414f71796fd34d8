namespace TwoAccountsWebdotNet.Model;

/// <summary>A bank account summary report: the inflows and outflows of one bank or cash account by account, a column a period.</summary>
[ProtoContract, Guid("2c6e65f8-8f7b-4ffd-a54d-08f4c8ac4bd7")]
public class BankAccountSummary : Object
{
    [ProtoMember(1)] public Guid? BankAccount;
    [ProtoMember(2)] public Period[] Periods;
    [ProtoMember(3)] public bool AccountCodes;
    [ProtoMember(4)] public bool ExcludeZeroBalances;

    [ProtoContract]
    public class Period
    {
        [ProtoMember(1)] public DateTime FromDate;
        [ProtoMember(2)] public DateTime ToDate;
    }
}
