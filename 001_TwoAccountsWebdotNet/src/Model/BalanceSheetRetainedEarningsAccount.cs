namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the profit and loss of the business, keyed by its type (Master.AccountKeys.RetainedEarnings).</summary>
[ProtoContract, Guid("43598fa9-d59e-460d-bb06-5819829222aa")]
public class BalanceSheetRetainedEarningsAccount : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("RetainedEarnings");
}
