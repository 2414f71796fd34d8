namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the customers' receivables, keyed by its type (Master.AccountKeys.AccountsReceivable).</summary>
[ProtoContract, Guid("09bfedc1-d812-483e-b340-e1f96eeeb71a")]
public class BalanceSheetAccountsReceivableAccount : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("AccountsReceivable");
}
