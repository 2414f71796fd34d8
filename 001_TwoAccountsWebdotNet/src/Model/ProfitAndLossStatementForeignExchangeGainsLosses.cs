namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the gains and losses GeneralLedger.RevaluateForeignExchangeAccounts works out, keyed by its type.</summary>
[ProtoContract, Guid("5e1b7c3d-9a2f-4e6b-8d4c-2f7a9b1e3c60")]
public class ProfitAndLossStatementForeignExchangeGainsLosses : ProfitAndLossStatementAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("ForeignExchangeGainsLosses");
}
