/*
 * Lists, per inventory item, the quantity still to receive on one purchase order, and turns
 * selected rows into a prefilled goods receipt. InnerGet3 nets the quantities of supplier-side
 * ledger transactions from the order and its goods receipts. GetBase64 encodes each row as a
 * protobuf payload, which OnBatchOperation later decodes into receipt lines. Each quantity cell
 * opens PurchaseOrderQtyToReceiveTransactions for that item.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseOrders;

[ProtoContract]
sealed class PurchaseOrderQtyToReceive : NakedTable34<Tuple<InventoryItem, decimal>>
{
    /// <summary>
    /// <see cref="Model.PurchaseOrder"/>.
    /// </summary>
    [ProtoMember(1)]
    public Guid PurchaseOrder;

    internal override string GetTitle()
    {
        // A missing file or order leaves the code and name empty rather than failing.
        return Strings.PurchaseOrder + " " + ApplicationData.Get(FileID)?.Single<Model.PurchaseOrder>(PurchaseOrder)?.GetCodeAndName() + " — " + Strings.QtyToReceive;
    }

    protected override void InnerGet3()
    {
        Database database = ApplicationData.Get(FileID);

        var transactions = database
            .OfType<Model.PurchaseOrder>()
            .Where(x => x.Key == PurchaseOrder)
            .SelectMany(x => x.GetGeneralLedgerTransactions(database))
            .Where(x => x.Supplier != null)
            .ToList();

        // Receipts are matched by their own PurchaseOrder field, so they count even without a
        // matching order.
        transactions.AddRange(
            database
            .OfType<GoodsReceipt>()
            .Where(x => x.PurchaseOrder == PurchaseOrder)
            .SelectMany(x => x.GetGeneralLedgerTransactions(database))
            .Where(x => x.Supplier != null)
            .ToList());

        // Quantities add up with their own signs: if the order yields 10 for an item and a receipt
        // -4, the row shows 6; rows then sort largest first.
        var rows = transactions
            .Where(x => x.Qty != null && x.InventoryItem != null)
            .GroupBy(x => x.InventoryItem)
            .Select(x => new { InventoryItem = x.Key, Qty = x.Sum(y => y.Qty!.Value) })
            .ToArray()
            .OrderByDescending(x => x.Qty)
            .Select(x => new Tuple<InventoryItem, decimal>(x.InventoryItem, x.Qty))
            .ToArray();

        Rows = rows;
        Columns = GetColumns();
        BatchOperation = new()
        {
            Button = Strings.NewGoodsReceipt,
        };
        base.InnerGet3();
    }

    public byte[][] GetBase64(Tuple<InventoryItem, decimal>[] rows)
    {
        List<byte[]> array = new();

        foreach (var row in rows)
        {
            // A null keeps positions aligned with rows; only positive remaining quantities get a
            // payload of item key and quantity.
            if (row.Item2 <= 0M)
            {
                array.Add(null);
                continue;
            }

            using MemoryStream stream = new();
            Serializer.Serialize(stream, new Tuple<Guid, decimal>(row.Item1.Key, row.Item2));
            array.Add(stream.ToArray());
        }

        return array.ToArray();
    }

    [Default]
    [Guid("c599b5b0-283b-4db5-a3bd-26d9158a61b7")]
    public string[] GetInventoryItem(Tuple<InventoryItem, decimal>[] rows)
    {
        return rows.Select(x => x.Item1.NameWithCode).ToArray();
    }

    [Default]
    [Guid("bdd3d6cf-d159-41cb-9f06-0f5a30a36687")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToReceive(Tuple<InventoryItem, decimal>[] rows)
    {
        // Built once so every drill-down returns to this table.
        string referrer = ToUrl();

        return rows.Select(x => new Tuple<decimal, BusinessTemplate>(
            x.Item2,
            new PurchaseOrderQtyToReceiveTransactions
            {
                FileID = FileID,
                InventoryItem = x.Item1.Key,
                PurchaseOrder = PurchaseOrder,
                Referrer = referrer
            })).ToArray();
    }

    protected override BusinessTemplate OnBatchOperation(byte[][] items)
    {
        // The protobuf deep clone gives a copy to fill in, leaving the stored receipt unchanged.
        GoodsReceipt header = ProtoBuf.Serializer.DeepClone(ApplicationData.Get(FileID).Single<GoodsReceipt>());
        // A missing order leaves the supplier null.
        header.Supplier = ApplicationData.Get(FileID).SingleOrDefault<Model.PurchaseOrder>(PurchaseOrder)?.Supplier;
        header.PurchaseOrder = PurchaseOrder;

        var lines = new List<GoodsReceipt.Line>();

        // Each item must be a GetBase64 payload; a null entry makes the MemoryStream constructor
        // throw.
        for (int i = 0; i < items.Length; i++)
        {
            using MemoryStream stream = new(items[i]);
            var param = ProtoBuf.Serializer.Deserialize<Tuple<Guid, decimal>>(stream);
            lines.Add(new()
            {
                Item = param.Item1,
                Qty = param.Item2,
            });
        }

        header.Lines = lines.ToArray();

        using MemoryStream stream2 = new();
        // The receipt reaches the form as serialized bytes, with a referrer back here.
        ProtoBuf.Serializer.Serialize(stream2, header);

        return new GoodsReceipts.GoodsReceiptForm
        {
            FileID = FileID,
            Data = stream2.ToArray(),
            Referrer = ToUrl(),
        };
    }
}
