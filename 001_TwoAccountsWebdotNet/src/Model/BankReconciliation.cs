namespace TwoAccountsWebdotNet.Model;

/// <summary>A bank statement's closing balance on a date, to agree with the account's cleared balance in the books.</summary>
[ProtoContract, Guid("a5d8412d-5fdb-440a-89f5-2396690bef05")]
public class BankReconciliation : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public Guid? BankAccount;
    [ProtoMember(3)] public decimal StatementBalance;
}
