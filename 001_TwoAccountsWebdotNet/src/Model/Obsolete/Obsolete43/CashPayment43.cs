/*
 * A cash payment record with a non-nullable date, a payee and a cash account key, and with no
 * clear status or clear date; the tax flag, theme, location and format-76 lines follow.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete43;

[ProtoContract, Guid("4b37295e-cbf3-4a2a-b69a-f5bb86b99d02")]
public class CashPayment43 : Model.Object
{
    [ProtoMember(1)] public DateTime Date;
    [ProtoMember(2)] public string Reference;
    [ProtoMember(3)] public string Payee;
    [ProtoMember(4)] public Guid? CashAccount;
    [ProtoMember(5)] public bool AmountsIncludeTax;
    [ProtoMember(6)] public string Description;
    [ProtoMember(7)] public Dictionary<Guid, string> CustomFields;
    [ProtoMember(8)] public Guid? Theme;
    [ProtoMember(9)] public bool CustomTheme;
    [ProtoMember(10)] public Guid? InventoryLocation;
    [ProtoMember(11)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
