/*
 * A record type whose only own field, tag 1, holds format-76 lines.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete16;

[ProtoContract, Guid("866f0d11-db20-476a-9e91-2fc20d7f1d19")]
public class UnclearedPayment16 : Model.Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Lines;
}
