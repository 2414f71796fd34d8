namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of what is not yet categorized, keyed by its type (Master.AccountKeys.Suspense).</summary>
[ProtoContract, Guid("2a40ec7f-9233-453c-be37-b757218ababe")]
public class BalanceSheetSuspenseAccount : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("Suspense");
}
