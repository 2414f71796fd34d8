/*
 * A record holding format-76 lines at tag 1 and a second array, Obsolete_Lines, at tag 2.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete33;

[ProtoContract, Guid("0e74314f-802b-4182-8ce0-e98f2352d106")]
public class Receipt33 : Model.Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Lines;
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
