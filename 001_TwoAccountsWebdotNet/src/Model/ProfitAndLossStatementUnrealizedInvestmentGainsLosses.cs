namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// The built-in account of the unrealized investment gains and losses, keyed by its type. A
/// business stores it from the start (the investment revaluations read it), so it is no
/// ProfitAndLossStatementAccount, which are the accounts the business made.
/// </summary>
[ProtoContract, Guid("8c0e2a4f-6b8d-4c1e-9a3f-5d7b9e1c3a58")]
public class ProfitAndLossStatementUnrealizedInvestmentGainsLosses : NamedObject, IGeneralLedgerAccount
{
    Guid IGeneralLedgerAccount.Key => Key;
    string IGeneralLedgerAccount.Name => GetName();
    bool IGeneralLedgerAccount.IsProfitAndLossAccount => true;

    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("UnrealizedInvestmentGainsLosses");
}
