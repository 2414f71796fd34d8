namespace TwoAccountsWebdotNet.Model;

/// <summary>A receipt received again and again: the one to receive next, copied into a new receipt on its date.</summary>
[ProtoContract, Guid("eeca3c79-44fb-48f0-bae4-8c455fdb3037")]
public class RecurringReceipt : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? ReceivedIn;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Enums.PayerPayeeType PaidBy;
    [ProtoMember(5)] public Guid? Customer;
    [ProtoMember(6)] public Guid? Supplier;
    [ProtoMember(7)] public string Contact;
    [ProtoMember(8)] public Receipt.Line[] Lines;
    [ProtoMember(9)] public bool AmountsAreTaxExclusive;
}
