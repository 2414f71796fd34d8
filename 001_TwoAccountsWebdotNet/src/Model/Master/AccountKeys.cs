namespace TwoAccountsWebdotNet.Model.Master;

/// <summary>The keys of the built-in accounts.</summary>
public static class AccountKeys
{
    public static readonly Guid AccountsPayable = new("17ab21c7-8c4f-4805-90a2-405413a3683f");
    public static readonly Guid AccountsReceivable = new("09bfedc1-d812-483e-b340-e1f96eeeb71a");
    public static readonly Guid BillableExpensesAssetAccount = new("8a64dc8e-899c-46ca-9efc-80f2a011cc9d");
    public static readonly Guid BillableExpensesInvoiced = new("e1ce0fe2-57fc-47ac-99ad-bcd85a28778d");
    public static readonly Guid CapitalAccounts = new("54a91fa3-03a1-4a9e-b328-f1ed82540628");
    public static readonly Guid EmployeeClearingAccount = new("c3c0de6b-10ff-4c59-8ce3-ca2618f37c58");
    public static readonly Guid ExpenseClaims = new("5c22cb4d-a202-490c-9c0b-652c6dfb349a");
    public static readonly Guid FixedAssets = new("231bec0d-bc6f-43c9-9251-b711c0940679");
    public static readonly Guid IntangibleAssets = new("9c87c2e7-ca60-4722-837f-584335eba79c");
    public static readonly Guid InventoryOnHand = new("2b1caf11-db59-49b0-944e-4bea5973782c");
    public static readonly Guid InventorySales = new("6d59df21-1aea-4616-ba09-84b90cacb300");
    public static readonly Guid Obsolete_CustomerCredits = new("ffece7f9-b3ea-464a-9768-aa77109d65af");
    public static readonly Guid Obsolete_SupplierCredits = new("a248be49-9a3a-45b5-8dc9-891de9c9f51e");
}
