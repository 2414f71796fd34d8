/*
 * A bank rule record whose five fields all carry the Obsolete_ prefix: a ledger account, a tax
 * code, a tracking code, a capital sub-account and format-76 lines.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete67;

[ProtoContract, Guid("e07c4db5-be81-4010-9f5b-2cb46dca2201")]
public class BankRule : Model.Object
{
    [ProtoMember(1)] public Guid? Obsolete_GeneralLedgerAccount;
    [ProtoMember(2)] public Guid? Obsolete_TaxCode;
    [ProtoMember(3)] public Guid? Obsolete_TrackingCode;
    [ProtoMember(4)] public Guid? Obsolete_CapitalSubAccount;
    [ProtoMember(5)] public Obsolete76.TransactionLine[] Obsolete_Lines;
}
