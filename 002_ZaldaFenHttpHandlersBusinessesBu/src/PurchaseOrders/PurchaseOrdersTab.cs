/*
 * Lists purchase orders with supplier, amount and the quantity still to receive, plus a header
 * button for the order lines. The quantity joins each order's own ledger lines with those of the
 * goods receipts that name it, and only a non-empty quantity cell becomes a link to the detail of
 * what is left.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;

/// <summary>
/// The Purchase Orders tab: each order with its supplier and total, and the quantity it has left
/// to receive, which opens PurchaseOrderQtyToReceive; a link to the orders' lines.
/// </summary>
[ProtoContract]
internal sealed class PurchaseOrders : NakedObjectsWithAutomaticRows<PurchaseOrder>
{
    protected override void OnHeaderSection(Context context)
    {
        base.OnHeaderSection(context);
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new PurchaseOrderLines { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.Lines);
    }

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("a8cd6a2d-55ad-4fb8-b979-edacefecf174")]
    public DateTime[] GetDate(PurchaseOrder[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("18af510c-169d-4634-887e-7119eda8aa26")]
    public string[] GetReference(PurchaseOrder[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("02fc4717-0f6e-49b4-9858-251164946d53")]
    public string[] GetSupplier(PurchaseOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        return rows.Select(x => database.SingleOrDefault<Supplier>(x.Supplier)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("7d39420d-df24-411b-9ff5-9030e750f5a0")]
    public string[] GetDescription(PurchaseOrder[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the order comes to, tax included, in the supplier's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("65e215ba-fa09-4188-8717-dbc9d27895c3")]
    public Tuple<decimal, Currency>[] GetAmount(PurchaseOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless the order has exactly one balancing line.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetReversedTransactionAmountWithCurrency()).ToArray();
    }

    /// <summary>Ordered less received, over the items with some left, as PurchaseOrderQtyToReceive counts it; none when nothing is left.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("0ed85bd2-307c-4cef-bdca-1a53be4735da")]
    public decimal?[] GetQtyToReceive(PurchaseOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Built once for all rows; receipts with no order are left out, and a key with no receipts
        // gives an empty sequence from the lookup.
        var received = database.OfType<GoodsReceipt>().Where(x => x.PurchaseOrder != null).ToLookup(x => x.PurchaseOrder.Value);
        return rows.Select(order =>
        {
            // Quantities are summed per item and only positive sums are added up, so an item
            // received beyond its order does not reduce what is left of the others: ordering 10 of
            // A and 5 of B and receiving 4 of A and 7 of B sums to 6 and -2, which gives 6.
            var qty = order.GetGeneralLedgerTransactions(database).Concat(received[order.Key].SelectMany(x => x.GetGeneralLedgerTransactions(database)))
                .Where(x => x.Supplier != null && x.Qty != null && x.InventoryItem != null).GroupBy(x => x.InventoryItem.Key)
                .Select(x => x.Sum(y => y.Qty.Value)).Where(x => x > 0).Sum();
            // Zero or less becomes null, so the cell is empty and WriteCell adds no link.
            return qty > 0 ? qty : (decimal?)null;
        }).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // The null check keeps orders with nothing left from getting a link.
        using (column.MergeTag == nameof(Strings.QtyToReceive) && column.GetValue(row) != null ? A(new PurchaseOrderQtyToReceive { FileID = FileID, PurchaseOrder = ((PurchaseOrder)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
