using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;

/// <summary>The Inventory Items tab: each inventory item with its code, name and the quantity on hand the ledger's stock lines add up to.</summary>
[ProtoContract]
internal sealed class InventoryItems : NakedObjectsWithAutomaticRows<InventoryItem>
{
    [NakedObjects.Guid("5f0c2b1e-8d4a-4e7b-9c31-2a6f0d8e4b17")]
    public string[] GetItemCode(InventoryItem[] rows) => rows.Select(x => x.ItemCode).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("9b3e7a52-1c6d-4f08-a2e9-7d5c3b1f6a84")]
    public string[] GetItemName(InventoryItem[] rows) => rows.Select(x => x.Name).ToArray();

    /// <summary>The stock lines of the documents that post (a purchase in, a sale out), not their tax lines.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("c4a81e6f-3b27-4d95-8e0a-6f2d9c7b5e31")]
    public decimal[] GetQtyOnHand(InventoryItem[] rows)
    {
        var qty = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID)
            .Where(x => x.GeneralLedgerAccount.IsInventoryOnHand && !x.IsTaxTransaction && x.InventoryItem != null && x.Qty.HasValue && x.Transaction.IsGeneralLedgerTransaction())
            .GroupBy(x => x.InventoryItem.Key).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));
        return rows.Select(x => qty.GetValueOrDefault(x.Key)).ToArray();
    }
}
