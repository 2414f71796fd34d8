namespace TwoAccountsWebdotNet.Model;

/// <summary>A sales quote issued again and again: the one to issue next, copied into a new sales quote on its date.</summary>
[ProtoContract, Guid("f3ba4f6a-20c6-4fdd-81d2-121f9cad01b7")]
public class RecurringSalesQuote : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public string BillingAddress;
    [ProtoMember(5)] public SalesQuote.Line[] Lines;
    [ProtoMember(6)] public bool AmountsIncludeTax;
    [ProtoMember(7)] public CustomFields CustomFields;
}
