namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("b7207cce-bd18-4c0c-a024-cc57581bf449")]
public class IntangibleAsset : Object
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceAccumulatedAmortization;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceAccumulatedAmortization2;
}
