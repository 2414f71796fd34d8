/*
 * Lists the supplier-side ledger transactions that move one inventory item's quantity on one
 * purchase order, drawn from the order and from goods receipts pointing at it. GetRows uses the
 * same order, receipt and supplier filters as PurchaseOrderQtyToReceive. Each row opens the
 * underlying transaction for viewing or editing.
 */
using ProtoBuf;
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;

[ProtoContract]
sealed class PurchaseOrderQtyToReceiveTransactions : Table
{
    /// <summary>
    /// <see cref="Model.InventoryItem"/>.
    /// </summary>
    [ProtoMember(1)]
    public Guid InventoryItem;

    /// <summary>
    /// <see cref="Model.PurchaseOrder"/>.
    /// </summary>
    [ProtoMember(2)]
    public Guid PurchaseOrder;

    internal override string GetTitle()
    {
        // SingleOrDefault with ?. yields a null title when the file or item is missing.
        return ApplicationData.Get(FileID)?.SingleOrDefault<Model.InventoryItem>(InventoryItem)?.NameWithCode;
    }

    protected override Column[] GetColumns()
    {
        return
        [
            new Column("date")
            {
                Name = Strings.Date,
                Type = typeof(DateTime),
            },
            new Column("transaction")
            {
                Name = Strings.Transaction,
                Type = typeof(int),
            },
            new Column("description")
            {
                Name = Strings.Description,
            },
            new Column("qtyToReceive")
            {
                Name = Strings.QtyToReceive,
                Type = typeof(int),
                IsBold = true,
                Sum = true,
                Banner = true,
                Balance = true,
            },
        ];
    }

    protected override System.Collections.Generic.IEnumerable<Row> GetRows()
    {
        Database database = ApplicationData.Get(FileID);

        var transactions = database
            .OfType<Model.PurchaseOrder>()
            .Where(x => x.Key == PurchaseOrder)
            .SelectMany(x => x.GetGeneralLedgerTransactions(database))
            .Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty != null)
            .Where(x => x.Supplier != null)
            .ToList();

        // Receipts are found by their PurchaseOrder field, as in the summary table.
        transactions.AddRange(
            database
            .OfType<GoodsReceipt>()
            .Where(x => x.PurchaseOrder == PurchaseOrder)
            .SelectMany(x => x.GetGeneralLedgerTransactions(database))
            .Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty != null)
            .Where(x => x.Supplier != null)
            .ToList());

        // Sorting on a bool puts true first, so positive quantities lead; LINQ's stable sort keeps
        // order lines ahead of receipt lines within each group.
        transactions = transactions
            .OrderByDescending(x => x.Qty > 0M)
            .ToList();

        Row[] rows = new Row[transactions.Count];

        for (int i = 0; i < rows.Length; i++)
        {
            var tr = transactions[i];
            rows[i] = new Row()
            {
                Edit = TransactionViewer.GetEditHandler(FileID, tr.Transaction, null),
                View = TransactionViewer.GetViewHandler(FileID, tr.Transaction, null),
                Cells =
                [
                    new Cell { Value = tr.Date },
                    new Cell { Value = tr.Transaction.GetTransactionName()},
                    new Cell { Value = tr.Transaction.GetDescriptionOrNull() },
                    new Cell { Value = tr.Qty!.Value, IsFlagged = tr.Qty.Value < 0M },
                ],
            };
        }

        return rows;
    }

}
