namespace TwoAccountsWebdotNet.Model;

/// <summary>A purchase invoice received again and again: the one to enter next, copied into a new purchase invoice on its date.</summary>
[ProtoContract, Guid("abed85bb-eacd-49a6-9ea3-36b612eaf841")]
public class RecurringPurchaseInvoice : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public Guid? Supplier;
    [ProtoMember(3)] public string Description;
    [ProtoMember(4)] public CustomFields CustomFields;
    [ProtoMember(5)] public PurchaseInvoice.Line[] Lines;
    [ProtoMember(6)] public bool AmountsIncludeTax;
}
