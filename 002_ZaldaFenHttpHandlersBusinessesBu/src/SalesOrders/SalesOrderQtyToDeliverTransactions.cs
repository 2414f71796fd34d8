/*
 * Lists, for one inventory item on one sales order, each customer-bearing ledger entry of that
 * order and of the delivery notes linked to it, with its quantity to deliver.
 * SalesOrderQtyToDeliver opens it from each quantity cell and sets both keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;

[ProtoContract]
sealed class SalesOrderQtyToDeliverTransactions : Table
{
    /// <summary>
    /// The inventory item and sales order keys together select the entries. Both must be set before
    /// the rows are built.
    /// </summary>
    [ProtoMember(1)]
    public Guid InventoryItem;
    [ProtoMember(2)]
    public Guid SalesOrder;

    internal override string? GetTitle()
    {
        return ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode;
    }

    /// <summary>
    /// The column order must match the cell order built in GetRows.
    /// </summary>
    protected override Column[] GetColumns()
    {
        return new[]
        {
            new Column("date") {Name = Strings.Date, Type = typeof(DateTime)},
            new Column("transaction") {Name = Strings.Transaction, Type = typeof(int)},
            new Column("description") {Name = Strings.Description},
            new Column("qtyToDeliver") {Name = Strings.QtyToDeliver, Type = typeof(int), IsBold = true, Sum = true, Banner = true, Balance = true}
        };
    }

    protected override IEnumerable<Row> GetRows()
    {
        var database = ApplicationData.Get(FileID);

        var transactions = database.OfType<SalesOrder>().Where(x => x.Key == SalesOrder).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty is not null).Where(x => x.Customer is not null).ToList();
        // The Guid? compares to SalesOrder with lifted equality, so delivery notes with no sales
        // order never match.
        transactions.AddRange(database.OfType<DeliveryNote>().Where(x => x.SalesOrder == SalesOrder).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty is not null).Where(x => x.Customer is not null));
        // Sorting on a boolean descending puts entries with positive Qty first. The sort is
        // stable, so the order within each group is kept.
        transactions = transactions.OrderByDescending(x => x.Qty is > 0).ToList();

        var rows = new Row[transactions.Count];

        for (var i = 0; i < rows.Length; i++)
        {
            var transaction = transactions[i];

            rows[i] = new Row
            {
                Edit = TransactionViewer.GetEditHandler(FileID, transaction.Transaction), View = TransactionViewer.GetViewHandler(FileID, transaction.Transaction), Cells = new[]
                {
                    new Cell {Value = transaction.Date}, new Cell {Value = transaction.Transaction.GetTransactionName()}, new Cell {Value = transaction.Transaction.GetDescriptionOrNull()}, new Cell {Value = transaction.Qty!.Value * -1, IsFlagged = transaction.Qty.Value > 0}
                }
            };
        }

        return rows;
    }
}
