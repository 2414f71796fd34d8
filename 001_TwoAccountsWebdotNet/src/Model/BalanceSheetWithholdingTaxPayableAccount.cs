namespace TwoAccountsWebdotNet.Model;

/// <summary>The built-in account of the tax withheld from what suppliers are paid (PurchaseInvoice.WithholdingTax), owed to the tax office; keyed by its type.</summary>
[ProtoContract, Guid("a7d3c9e1-5b2f-4e8a-9c6d-1f3b5d7e9a04")]
public class BalanceSheetWithholdingTaxPayableAccount : BalanceSheetAccount
{
    public override string GetName() => Name ?? Globalization.Strings.GetPropertyValue("WithholdingTaxPayable");
}
