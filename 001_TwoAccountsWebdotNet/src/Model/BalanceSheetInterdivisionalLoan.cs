namespace TwoAccountsWebdotNet.Model;

/// <summary>
/// The built-in account, keyed by its type, that takes what a division's balance sheet lacks to
/// balance: what the division owes the others, or they it. No line posts to it; the statements
/// work it out.
/// </summary>
[ProtoContract, Guid("1817faab-440b-4416-8a51-a318681607c3")]
public class BalanceSheetInterdivisionalLoan : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("InterdivisionalLoan");
}
