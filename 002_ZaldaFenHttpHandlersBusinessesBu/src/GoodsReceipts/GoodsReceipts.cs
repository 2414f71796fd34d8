using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.GoodsReceipts;

/// <summary>The Goods Receipts tab: each goods receipt with its supplier, the order it receives and what it receives.</summary>
[ProtoContract]
internal sealed class GoodsReceipts : NakedObjectsWithAutomaticRows<GoodsReceipt>
{
    /// <summary>The GoodsReceipt stored under its type's key is the template new ones start from, not a row.</summary>
    protected override GoodsReceipt[] OnGetRows(GoodsReceipt[] rows) => rows.Where(x => x.Key != TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(GoodsReceipt))).ToArray();

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("bd7ff629-2d49-4cf8-bb79-c68dc3e4aaf7")]
    public DateTime[] GetDate(GoodsReceipt[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("548a1724-8334-4992-a037-25942e5460b9")]
    public string[] GetReference(GoodsReceipt[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("c9e7ea09-6542-40bb-b0fc-ec4504b76815")]
    public string[] GetSupplier(GoodsReceipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.Name).ToArray();
    }

    /// <summary>The order received: the linked purchase order's reference, else the order number typed in.</summary>
    [NakedObjects.Default, NakedObjects.Guid("22f8db34-65fb-41b1-8ced-214b5cd8a68e")]
    public string[] GetOrderNumber(GoodsReceipt[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<PurchaseOrder>(x.PurchaseOrder)?.GetName() ?? x.OrderNumber).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("acdde9f8-b8d6-4607-87af-194b1a265cf6")]
    public string[] GetDescription(GoodsReceipt[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("8f422d2a-318f-4d0f-a988-3d25e2720662")]
    public decimal[] GetQty(GoodsReceipt[] rows) => rows.Select(x => (x.Lines ?? []).Sum(y => y?.Qty ?? 0)).ToArray();
}
