namespace TwoAccountsWebdotNet.Model;

/// <summary>A sales order issued again and again: the one to issue next, copied into a new sales order on its date.</summary>
[ProtoContract, Guid("9468b7c6-f7d4-4306-a0c3-a6042195f2f8")]
public class RecurringSalesOrder : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public string BillingAddress;
    [ProtoMember(5)] public SalesOrder.Line[] Lines;
    [ProtoMember(6)] public bool AmountsIncludeTax;
    [ProtoMember(7)] public CustomFields CustomFields;
}
