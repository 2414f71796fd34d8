/*
 * A single record type for cash deposits and withdrawals, told apart by Type at tag 1, with one
 * Contact in place of Payee or Payer; the fields after it follow CashPayment43, each one tag
 * higher.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete44;

[ProtoContract, Guid("1c9d499d-1a00-4eb1-91d0-2f7cc919435a")]
public class CashTransaction44 : Model.Object
{
    [ProtoMember(1)] public CashTransactionType Type;
    [ProtoMember(2)] public DateTime Date;
    [ProtoMember(3)] public string Reference;
    [ProtoMember(4)] public string Contact;
    [ProtoMember(5)] public Guid? CashAccount;
    [ProtoMember(6)] public bool AmountsIncludeTax;
    [ProtoMember(7)] public string Description;
    [ProtoMember(8)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(9)] public Guid? Theme;
    [ProtoMember(10)] public bool CustomTheme;
    [ProtoMember(11)] public Guid? InventoryLocation;
    [ProtoMember(12)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
