/*
 * Shows the sales orders tab: each column method takes all rows and returns an array in their
 * order. Amounts come from each order's balancing ledger line. The quantity to deliver is worked
 * out from the order's ledger lines and those of the delivery notes that name it. WriteCell turns
 * each non-empty quantity into a link to SalesOrderQtyToDeliver for that order, and the header
 * adds a button to the orders' lines.
 */
using System;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;

/// <summary>
/// The Sales Orders tab: each order with its customer and total, and the quantity it has left to
/// deliver, which opens SalesOrderQtyToDeliver; a link to the orders' lines.
/// </summary>
[ProtoContract]
internal sealed class SalesOrders : NakedObjectsWithAutomaticRows<SalesOrder>
{
    protected override void OnHeaderSection(Context context)
    {
        base.OnHeaderSection(context);
        // Hidden when printing; Referrer brings the lines page back here.
        using (Div(@class: "mb-4 print:hidden"))
        using (A(new SalesOrderLines { FileID = FileID, Referrer = ToUrl() }.ToUrl(), @class: "btn btn-default"))
            Write(Strings.Lines);
    }

    [NakedObjects.Default, NakedObjectsWithFutureDateWarning.WarnIfFutureDate, NakedObjects.Center, NakedObjects.WhitespaceNoWrap, NakedObjects.Guid("0f4c2a8e-6b1d-4e3f-9a7c-5d2b8e1f4a06")]
    public DateTime[] GetDate(SalesOrder[] rows) => rows.Select(x => x.Date).ToArray();

    [NakedObjects.Default, NakedObjectsWithSorting.PaddedSorting, NakedObjects.Guid("7b3e9f1a-2c4d-4b6e-8f0a-1c3e5a7b9d28")]
    public string[] GetReference(SalesOrder[] rows) => rows.Select(x => x.Reference).ToArray();

    [NakedObjects.Default, NakedObjects.Guid("b5d7f9a1-3c5e-4f7a-9b1d-3f5a7c9e1b47")]
    public string[] GetCustomer(SalesOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // A missing customer gives a null name.
        return rows.Select(x => database.SingleOrDefault<Customer>(x.Customer)?.Name).ToArray();
    }

    [NakedObjects.Default, NakedObjects.Guid("d1f3a5c7-9e1b-4d3f-8a5c-7e9b1d3f5a69")]
    public string[] GetDescription(SalesOrder[] rows) => rows.Select(x => x.Description).ToArray();

    /// <summary>What the order comes to, tax included, in the customer's currency.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Bold, NakedObjectsWithColumnTotals.Sum, NakedObjects.Guid("2e4a6c8e-0a2c-4e6a-8c0e-2a4c6e8a0c81")]
    public Tuple<decimal, Currency>[] GetAmount(SalesOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Single throws unless the order yields exactly one balancing line.
        return rows.Select(x => x.GetGeneralLedgerTransactions(database).Single(y => y.IsBalancing).GetTransactionAmountWithCurrency()).ToArray();
    }

    /// <summary>Ordered less delivered, over the items with some left, as SalesOrderQtyToDeliver counts it; none when nothing is left.</summary>
    [NakedObjects.Default, NakedObjects.Right, NakedObjects.Guid("6a8c0e2a-4c6e-4a8c-0e2a-4c6e8a0c2e93")]
    public decimal?[] GetQtyToDeliver(SalesOrder[] rows)
    {
        var database = ApplicationData.Get(FileID);
        // Built once for all rows; notes with no sales order are skipped, and an order with no
        // notes gets an empty group from the lookup.
        var delivered = database.OfType<DeliveryNote>().Where(x => x.SalesOrder != null).ToLookup(x => x.SalesOrder.Value);
        return rows.Select(order =>
        {
            // Only customer-side lines with a quantity and an inventory item count, summed per
            // item and negated; only positive results add up. If item A's lines sum to −6, item
            // B's to 0 and item C's to +1, then A adds 6 and B and C are dropped, so an
            // over-delivered item never offsets another; the total is 6.
            var qty = order.GetGeneralLedgerTransactions(database).Concat(delivered[order.Key].SelectMany(x => x.GetGeneralLedgerTransactions(database)))
                .Where(x => x.Customer != null && x.Qty != null && x.InventoryItem != null).GroupBy(x => x.InventoryItem.Key)
                .Select(x => -x.Sum(y => y.Qty.Value)).Where(x => x > 0).Sum();
            // Zero becomes null, which leaves the cell blank and without a link.
            return qty > 0 ? qty : (decimal?)null;
        }).ToArray();
    }

    protected override void WriteCell(Column column, object row)
    {
        // The column is found by its merge tag; for other columns, or a null value, using gets
        // null and the cell is written without a link.
        using (column.MergeTag == nameof(Strings.QtyToDeliver) && column.GetValue(row) != null ? A(new SalesOrderQtyToDeliver { FileID = FileID, SalesOrder = ((SalesOrder)row).Key, Referrer = ToUrl() }.ToUrl()) : null)
            base.WriteCell(column, row);
    }
}
