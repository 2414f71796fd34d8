namespace TwoAccountsWebdotNet.Model;

[ProtoContract, Guid("540ae29f-c093-4af8-989d-1e6188be7ee1")]
public class FixedAsset : Object
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceAccumulatedDepreciation;
    [ProtoMember(4)] public decimal Obsolete_StartingBalanceAcquisitionCost2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceAccumulatedDepreciation2;
}
