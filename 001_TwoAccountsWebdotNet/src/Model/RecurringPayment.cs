namespace TwoAccountsWebdotNet.Model;

/// <summary>A payment made again and again: the one to make next, copied into a new payment on its date.</summary>
[ProtoContract, Guid("28a6d0a2-cabb-4895-ba47-aa001dc6880f")]
public class RecurringPayment : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? PaidFrom;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public Enums.PayerPayeeType Payee;
    [ProtoMember(5)] public Guid? Customer;
    [ProtoMember(6)] public Guid? Supplier;
    [ProtoMember(7)] public string Contact;
    [ProtoMember(8)] public Payment.Line[] Lines;
    [ProtoMember(9)] public bool AmountsAreTaxExclusive;
}
