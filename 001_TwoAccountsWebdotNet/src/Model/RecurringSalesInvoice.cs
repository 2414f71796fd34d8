namespace TwoAccountsWebdotNet.Model;

/// <summary>A sales invoice issued again and again: the one to issue next, copied into a new sales invoice on its date.</summary>
[ProtoContract, Guid("5fe9dc22-bd30-4bc8-b8fe-b36ef57d94a0")]
public class RecurringSalesInvoice : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? Customer;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public string BillingAddress;
    [ProtoMember(5)] public SalesInvoice.Line[] Lines;
    [ProtoMember(6)] public bool AmountsIncludeTax;
    [ProtoMember(7)] public CustomFields CustomFields;
}
