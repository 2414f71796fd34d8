namespace TwoAccountsWebdotNet.Model;

/// <summary>A transfer made again and again: the one to make next, copied into a new inter account transfer on its date.</summary>
[ProtoContract, Guid("a93c0761-4f2d-4ca3-b202-98080fe33e5d")]
public class RecurringInterAccountTransfer : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public string Description;
    [ProtoMember(3)] public Guid? PaidFrom;
    [ProtoMember(4)] public decimal CreditAmount;
    [ProtoMember(5)] public Guid? ReceivedIn;
    [ProtoMember(6)] public decimal DebitAmount;
}
