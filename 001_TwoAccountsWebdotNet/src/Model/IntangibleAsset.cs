namespace TwoAccountsWebdotNet.Model;

/// <summary>An intangible asset: bought on the intangible assets account (at cost), amortized by amortization entries, and disposed of on its disposal date (GeneralLedger.DisposeIntangibleAssets).</summary>
[ProtoContract, Guid("b7207cce-bd18-4c0c-a024-cc57581bf449")]
public class IntangibleAsset : NamedObject
{
    [ProtoMember(1)] public bool Obsolete_HasStartingBalance;
    [ProtoMember(2)] public decimal Obsolete_StartingBalanceCost;
    [ProtoMember(3)] public decimal Obsolete_StartingBalanceAccumulatedAmortization;
    [ProtoMember(4)] public decimal Obsolete_StartingBalance2;
    [ProtoMember(5)] public decimal Obsolete_StartingBalanceAccumulatedAmortization2;
    [ProtoMember(6)] public string Code;
    [ProtoMember(7)] public bool DisposedIntangibleAsset;
    [ProtoMember(8)] public DateTime? DisposalDate;
    /// <summary>The years the amortization worksheet spreads the cost over, straight line.</summary>
    [ProtoMember(9)] public int? UsefulLifeYears;

    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
