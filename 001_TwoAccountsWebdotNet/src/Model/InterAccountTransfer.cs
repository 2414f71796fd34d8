namespace TwoAccountsWebdotNet.Model;

/// <summary>Money moved from one bank or cash account to another: CreditAmount leaves PaidFrom, DebitAmount reaches ReceivedIn.</summary>
[ProtoContract, Guid("56643dfc-11aa-4b39-859c-e011034ba86b")]
public class InterAccountTransfer : Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Guid? PaidFrom;
    [ProtoMember(5)] public decimal CreditAmount;
    [ProtoMember(6)] public Guid? ReceivedIn;
    [ProtoMember(7)] public decimal DebitAmount;
    [ProtoMember(8)] public bool CustomTheme;
    [ProtoMember(9)] public Guid? Theme;
}
