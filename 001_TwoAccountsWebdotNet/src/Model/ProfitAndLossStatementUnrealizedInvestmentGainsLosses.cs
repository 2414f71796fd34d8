namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// The built-in account of the unrealized investment gains and losses, keyed by its type, which the
/// investment revaluations post to: like the capital gains on investments, the statements show it
/// once the ledger posts to it.
/// </summary>
[ProtoContract, Guid("8c0e2a4f-6b8d-4c1e-9a3f-5d7b9e1c3a58")]
public class ProfitAndLossStatementUnrealizedInvestmentGainsLosses : ProfitAndLossStatementAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("UnrealizedInvestmentGainsLosses");
}
