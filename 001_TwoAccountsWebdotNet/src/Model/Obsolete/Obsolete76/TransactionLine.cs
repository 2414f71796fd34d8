/*
 * Arrays of this line fill the Lines fields of the record types in the other Obsolete namespaces;
 * it is neither an Object nor an ITransactionLine, so Object.MapBaseFields adds no Key or
 * Timestamp to its contract, which keeps tags 1 to 25 and nothing else.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete76;

/// <summary>A line of the documents of data format 76 and before.</summary>
[ProtoContract]
public class TransactionLine
{
    [ProtoMember(1)] public Guid? Account;
    [ProtoMember(2)] public decimal Amount;
    [ProtoMember(3)] public decimal? Qty;
    [ProtoMember(4)] public Guid? Item;
    [ProtoMember(5)] public Guid? TaxCode;
    [ProtoMember(6)] public Guid? TrackingCode;
    [ProtoMember(7)] public Guid? MemberAccount;
    [ProtoMember(8)] public Guid? Invoice;
    [ProtoMember(9)] public Guid? BillableExpenseCustomer;
    [ProtoMember(10)] public Guid? Obsolete_Account;
    /// <summary>
    /// Unlike the other keys, Obsolete_Item is a plain Guid, not a nullable one, so a line that
    /// never set it reads back as Guid.Empty and not as null.
    /// </summary>
    [ProtoMember(11)] public Guid Obsolete_Item;
    [ProtoMember(12)] public Guid? Obsolete_InventoryItem;
    [ProtoMember(13)] public Guid? Obsolete_BillableExpense;
    /// <summary>
    /// An enum field, so an unset value reads as the enum's zero value.
    /// </summary>
    [ProtoMember(14)] public Model.BillableExpenseDisbursementStatus Obsolete_DisbursementStatus;
    [ProtoMember(15)] public Guid? Obsolete_DisbursementSalesInvoice;
    [ProtoMember(16)] public DateTime? Obsolete_DisbursementWriteOffDate;
    [ProtoMember(17)] public Guid? Obsolete_Customer;
    [ProtoMember(18)] public Guid? Obsolete_Supplier;
    [ProtoMember(19)] public Guid? Obsolete_Employee;
    [ProtoMember(20)] public Guid? Obsolete_ExpenseClaimPayer;
    [ProtoMember(21)] public Guid? Obsolete_FixedAsset;
    [ProtoMember(22)] public Guid? Obsolete_IntangibleAsset;
    [ProtoMember(23)] public Guid? Obsolete_Member;
    [ProtoMember(24)] public Guid? Obsolete_PurchaseInvoice;
    [ProtoMember(25)] public Guid? Obsolete_SalesInvoice;

    /// <summary>A copy of the line; its fields are all values, so the copy shares nothing with it.</summary>
    public TransactionLine Clone(bool deep) => (TransactionLine)MemberwiseClone();
}
