namespace TwoAccountsWebdotNet.Model;

/// <summary>A fixed asset: bought on the fixed assets account (at cost), depreciated by depreciation entries, and disposed of on its disposal date (GeneralLedger.DisposeFixedAssets).</summary>
[ProtoContract, Guid("540ae29f-c093-4af8-989d-1e6188be7ee1")]
public class FixedAsset : NamedObject
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceAccumulatedDepreciation;
    [ProtoMember(4)] public decimal Obsolete_StartingBalanceAcquisitionCost2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceAccumulatedDepreciation2;
    [ProtoMember(6)] public string Code;
    [ProtoMember(7)] public bool DisposedFixedAsset;
    [ProtoMember(8)] public DateTime? DisposalDate;
    // What the depreciation worksheet works the depreciation out from.
    [ProtoMember(9)] public Enums.DepreciationMethod DepreciationMethod;
    [ProtoMember(10)] public int? UsefulLifeYears;
    [ProtoMember(11)] public decimal SalvageValue;

    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
