/*
 * A bank payment record: a nullable date, a reference, a payee name, a bank account key, a clear
 * status and its date, a tax-inclusive flag, a description, custom fields, a theme, an inventory
 * location and format-76 lines at tag 13.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete42;

[ProtoContract, Guid("1db980a9-6710-462a-968c-fe51059083b0")]
public class BankPayment42 : Model.Object
{
    [ProtoMember(1)] public DateTime? Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Payee;
    [ProtoMember(4)] public Guid? BankAccount;
    [ProtoMember(5)] public Model.Enums.BankClearStatus BankClearStatus;
    [ProtoMember(6)] public DateTime? BankClearDate;
    [ProtoMember(7)] public bool AmountsIncludeTax;
    [ProtoMember(8)] public string Description;
    [ProtoMember(9)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(10)] public Guid? Theme;
    [ProtoMember(11)] public bool CustomTheme;
    [ProtoMember(12)] public Guid? InventoryLocation;
    [ProtoMember(13)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
