namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the capital gainson investments, keyed by its type.</summary>
[ProtoContract, Guid("3a5c7e9b-1d3f-4b6a-8c2e-4f6a8c0e2b74")]
public class ProfitAndLossStatementCapitalGainsOnInvestments : ProfitAndLossStatementAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("CapitalGainsOnInvestments");
}
