/*
 * Shows production orders as rows, each public Get method turning the whole array of orders into
 * one value per order, in the same order, for its column. Only the finished item column reads the
 * file's data, and the form points its bill of materials field at inventory items.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.ProductionOrders;

/// <summary>The Production Orders tab: each order with the finished item it makes and how many.</summary>
[ProtoContract]
internal sealed class ProductionOrders : NakedObjectsWithAutomaticRows<ProductionOrder>
{
    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("3d9b6e21-7a4c-4f18-b5e3-1c8a2f6d9e07")]
    public DateTime[] GetDate(ProductionOrder[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("e71c4a98-2b5f-4d63-9a0e-8f3b6c2d1a75")]
    public string[] GetReference(ProductionOrder[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("6a2f8d13-9e4b-4c71-b806-5d1e3a7c9f42")]
    public string[] GetDescription(ProductionOrder[] rows) => rows.Select(x => x.Description).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("b8e5c3a1-4f7d-4a29-8c16-0e9d2b5f7a63")]
    public string[] GetFinishedInventoryItem(ProductionOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Each order's finished item is looked up by its key; an order whose item is not found
        // gets a null name through ?. rather than an exception.
        return rows.Select(x => database.SingleOrDefault<InventoryItem>(x.FinishedInventoryItem)?.GetNameWithCode()).ToArray();
    }

    /// <summary>
    /// Quantities are passed through as stored; the Sum attribute gives the column its total.
    /// </summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("2c7a9e64-8d1b-4f35-a9e2-6b4f0c8d3e19")]
    public decimal[] GetQty(ProductionOrder[] rows) => rows.Select(x => x.Qty).ToArray();
}

/// <summary>The form of a production order.</summary>
[ProtoContract]
internal sealed class ProductionOrderForm : NakedVueForm<ProductionOrder>
{
    // A component of the bill of materials is an inventory item.
    protected override (Guid, string)[] GetReferences(string field) => base.GetReferences(field == nameof(ProductionOrder.Line.BillOfMaterials) ? nameof(InventoryItem) : field);
}
