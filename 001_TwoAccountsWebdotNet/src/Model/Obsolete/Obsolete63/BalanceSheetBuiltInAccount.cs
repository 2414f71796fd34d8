/*
 * A record holding a starting balance flag and two starting balance amounts at tags 2 and 3, all
 * named with Obsolete_.
 */
namespace TwoAccountsWebdotNet.Model.Obsolete.Obsolete63;

[ProtoContract, Guid("23f4d4b7-fc6d-4479-bbf0-45b5cf5771a4")]
public class BalanceSheetBuiltInAccount : Model.Object
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalance;
    [ProtoMember(3)] public decimal Obsolete_StartingBalance2;
}
