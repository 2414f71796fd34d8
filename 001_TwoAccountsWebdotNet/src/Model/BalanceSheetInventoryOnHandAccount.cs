namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the inventory items, keyed by its type (Master.AccountKeys.InventoryOnHand).</summary>
[ProtoContract, Guid("2b1caf11-db59-49b0-944e-4bea5973782c")]
public class BalanceSheetInventoryOnHandAccount : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("InventoryOnHand");
}
