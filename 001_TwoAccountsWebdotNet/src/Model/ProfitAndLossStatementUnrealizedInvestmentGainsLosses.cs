namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the unrealized investment gains losses, keyed by its type.</summary>
[ProtoContract, Guid("8c0e2a4f-6b8d-4c1e-9a3f-5d7b9e1c3a58")]
public class ProfitAndLossStatementUnrealizedInvestmentGainsLosses : ProfitAndLossStatementAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("UnrealizedInvestmentGainsLosses");
}
