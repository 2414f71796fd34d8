/*
 * A record type whose only own field, tag 1, also holds format-76 lines.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete16;

[ProtoContract, Guid("2def2ed4-8145-46e2-9593-64887152547d")]
public class UnclearedReceipt16 : Model.Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
