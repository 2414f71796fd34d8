namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the investments market value increment, keyed by its type.</summary>
[ProtoContract, Guid("5e7a9c1b-3d5f-4a2c-8e4b-6f8a0c2e4b97")]
public class BalanceSheetInvestmentsMarketValueIncrement : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("InvestmentsMarketValueIncrement");
}
