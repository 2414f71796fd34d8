/*
 * A record holding two arrays of format-76 lines: Lines at tag 1 and Obsolete_Lines at tag 2.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete33;

[ProtoContract, Guid("3f50f946-b0aa-4d0b-86ae-d92560d746dd")]
public class Payment33 : Model.Object
{
    [ProtoMember(1)] public Obsolete.Obsolete76.TransactionLine[] Lines;
    [ProtoMember(2)] public Obsolete.Obsolete76.TransactionLine[] Obsolete_Lines;
}
