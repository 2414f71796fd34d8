/*
 * Flattens inventory transfers into one table row per line, with the newest transfer first. Each
 * line repeats its transfer's date, reference and locations.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryTransfers;

/// <summary>Inventory Transfers - Lines: a row for each line of each transfer, newest first, each opening its transfer.</summary>
[ProtoContract]
internal sealed class InventoryTransferLines : Table
{
    internal override string GetTitle() => Strings.InventoryTransfers + " - " + Strings.Lines;

    /// <summary>
    /// Only the quantity column is totalled.
    /// </summary>
    protected override Column[] GetColumns() =>
    [
        new("date") { Name = Strings.Date, Type = typeof(DateTime) },
        new("reference") { Name = Strings.Reference },
        new("from") { Name = Strings.From },
        new("to") { Name = Strings.To },
        new("item") { Name = Strings.Item },
        new("qty") { Name = Strings.Qty, Type = typeof(decimal), Sum = true },
    ];

    protected override IEnumerable<Row> GetRows()
    {
        var database = ApplicationData.Get(FileID);
        // Transfers with no lines, and null lines, add no rows. Keys that match no location or
        // item give empty cells. Lines of one transfer keep their order, and each row edits the
        // whole transfer and returns here.
        return database.OfType<InventoryTransfer>().OrderByDescending(x => x.Date).SelectMany(x => (x.Lines ?? []).Where(y => y != null).Select(y => new Row
        {
            Edit = new InventoryTransferForm { FileID = FileID, Key = x.Key, Referrer = ToUrl() },
            Cells =
            [
                new Cell { Value = x.Date },
                new Cell { Value = x.Reference },
                new Cell { Value = database.SingleOrDefault<InventoryLocation>(x.InventoryLocation)?.Name },
                new Cell { Value = database.SingleOrDefault<InventoryLocation>(x.ToInventoryLocation)?.Name },
                new Cell { Value = database.SingleOrDefault<InventoryItem>(y.Item)?.GetNameWithCode() },
                new Cell { Value = y.Qty },
            ],
        })).ToList();
    }
}
