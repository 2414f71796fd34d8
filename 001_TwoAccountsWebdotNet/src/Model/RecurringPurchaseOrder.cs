namespace TwoAccountsWebdotNet.Model;

/// <summary>A purchase order issued again and again: the one to issue next, copied into a new purchase order on its date.</summary>
[ProtoContract, Guid("39da442e-b15d-41ee-8c45-01e6db12e456")]
public class RecurringPurchaseOrder : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? Supplier;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public CustomFields CustomFields;
    [ProtoMember(5)] public PurchaseOrder.Line[] Lines;
    [ProtoMember(6)] public bool AmountsIncludeTax;
}
