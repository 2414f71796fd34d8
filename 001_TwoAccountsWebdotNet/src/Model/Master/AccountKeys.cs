namespace TwoAccountsWebdotNet.Model.Master;

/// <summary>The keys of the built-in accounts.</summary>
public static class AccountKeys
{
    public static readonly Guid AccountsPayable = new("17ab21c7-8c4f-4805-90a2-405413a3683f");
    public static readonly Guid AccountsReceivable = new("09bfedc1-d812-483e-b340-e1f96eeeb71a");
    public static readonly Guid BillableExpensesAssetAccount = new("8a64dc8e-899c-46ca-9efc-80f2a011cc9d");
    public static readonly Guid BillableExpensesInvoiced = new("e1ce0fe2-57fc-47ac-99ad-bcd85a28778d");
    public static readonly Guid CashAtBank = new("4249e7cb-8361-43ad-9c96-189c7cec5405");
    public static readonly Guid CapitalAccounts = new("54a91fa3-03a1-4a9e-b328-f1ed82540628");
    public static readonly Guid EmployeeClearingAccount = new("c3c0de6b-10ff-4c59-8ce3-ca2618f37c58");
    public static readonly Guid ExpenseClaims = new("5c22cb4d-a202-490c-9c0b-652c6dfb349a");
    public static readonly Guid FixedAssets = new("231bec0d-bc6f-43c9-9251-b711c0940679");
    public static readonly Guid IntangibleAssets = new("9c87c2e7-ca60-4722-837f-584335eba79c");
    /// <summary>The accounts of fixed and intangible assets (at cost, and what depreciation or amortization wrote off), of investments (at cost), and the expenses and disposal gains or losses of the assets.</summary>
    public static readonly Guid FixedAssetsAccumulatedDepreciation = new("b1d3f5a7-9c2e-4b4d-8f6a-0c2e4a6c8e13");
    public static readonly Guid IntangibleAssetsAccumulatedAmortization = new("c2e4a6b8-0d3f-4c5e-9a7b-1d3f5b7d9f24");
    public static readonly Guid Investments = new("d3f5b7c9-1e4a-4d6f-8b8c-2e4a6c8e0a35");
    public static readonly Guid Depreciation = new("e4a6c8d0-2f5b-4e7a-9c9d-3f5b7d9f1b46");
    public static readonly Guid Amortization = new("f5b7d9e1-3a6c-4f8b-8dae-4a6c8e0a2c57");
    public static readonly Guid GainLossOnDisposalOfFixedAssets = new("a6c8e0f2-4b7d-4a9c-9ebf-5b7d9f1b3d68");
    public static readonly Guid GainLossOnDisposalOfIntangibleAssets = new("b7d9f1a3-5c8e-4bad-8fc0-6c8e0a2c4e79");
    public static readonly Guid InventoryOnHand = new("2b1caf11-db59-49b0-944e-4bea5973782c");
    public static readonly Guid InventorySales = new("6d59df21-1aea-4616-ba09-84b90cacb300");
    /// <summary>The expenses of inventory: the cost of what is sold, and of what is written off.</summary>
    public static readonly Guid InventoryCost = new("cb2079e7-b3cb-4bf2-986c-e58305ac6641");
    public static readonly Guid InventoryWriteOffs = new("7dc723d4-a018-4ca8-8140-15e695377c4b");
    /// <summary>The income account of late payment fees.</summary>
    public static readonly Guid LatePaymentFees = new("7fefd3be-bcf7-4ac9-8219-24c9a378f784");
    public static readonly Guid RetainedEarnings = new("43598fa9-d59e-460d-bb06-5819829222aa");
    /// <summary>The tax customers withheld (WithholdingTaxReceipt), which the tax office owes.</summary>
    public static readonly Guid WithholdingTaxReceivable = new("2c3d7e78-7c91-4a8b-89ab-ed0873e24da8");
    public static readonly Guid Suspense = new("2a40ec7f-9233-453c-be37-b757218ababe");
    /// <summary>Where the tax of a tax code that names no account goes.</summary>
    public static readonly Guid TaxPayable = new("26a410f7-95dc-432f-9e9a-edeb574c8702");
    public static readonly Guid Obsolete_CustomerCredits = new("ffece7f9-b3ea-464a-9768-aa77109d65af");
    public static readonly Guid Obsolete_SupplierCredits = new("a248be49-9a3a-45b5-8dc9-891de9c9f51e");
}
