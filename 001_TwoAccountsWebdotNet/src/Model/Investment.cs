namespace TwoAccountsWebdotNet.Model;

/// <summary>An investment: bought (positive quantity) and sold (negative) on the investments account; GeneralLedger.CalculateRealizedInvestmentGains works out the gains of the sales.</summary>
[ProtoContract, Guid("4d8e2f61-3a7c-4b95-8e0d-5c1f9a2b6e73")]
public class Investment : NamedObject
{
    [ProtoMember(1)] public string Code;

    public override string GetCodeAndName() => CodeAndName(Code, Name);
}
