/*
 * A single record type for bank receipts and payments, told apart by Type at tag 1, with one
 * Contact in place of Payer or Payee, a non-nullable Date, Reference at tag 3 and
 * Obsolete_Reference at tag 4; the bank, tax, theme and location fields of BankPayment42 follow,
 * and the format-76 lines sit at tag 15.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete66;

[ProtoContract, Guid("f20f16eb-f712-443f-b7f6-d7affc64f4b5")]
public class ReceiptOrPayment : Model.Object
{
    [ProtoMember(1)] public ReceiptOrPaymentType Type;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Obsolete_Reference;
    [ProtoMember(5)] public string Contact;
    [ProtoMember(6)] public Guid? BankAccount;
    [ProtoMember(7)] public Model.Enums.BankClearStatus BankClearStatus;
    [ProtoMember(8)] public DateTime? BankClearDate;
    [ProtoMember(9)] public bool AmountsIncludeTax;
    [ProtoMember(10)] public string Description;
    [ProtoMember(11)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(12)] public Guid? Theme;
    [ProtoMember(13)] public bool CustomTheme;
    [ProtoMember(14)] public Guid? InventoryLocation;
    [ProtoMember(15)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
