using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.DeliveryNotes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;

[ProtoContract]
[Guid("eb46ec1f-e1ce-44af-90f4-c69b1454cebd")]
sealed class SalesOrderQtyToDeliver : NakedTable<Tuple<InventoryItem, decimal>>
{
    [ProtoMember(1)]
    public Guid SalesOrder;

    internal override string GetTitle()
    {
        return new[] {Strings.SalesOrder, " ", ApplicationData.Get(FileID)?.SingleOrDefault<SalesOrder>(SalesOrder)?.GetCodeAndName(), " — ", Strings.QtyToDeliver}.Concatenate();
    }

    protected override void InnerGet3()
    {
        var database = ApplicationData.Get(FileID);

        // Only transactions with a customer are counted. Delivery notes are linked through their
        // SalesOrder field in the next statement.
        var transactions = database.OfType<SalesOrder>().Where(x => x.Key == SalesOrder).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.Customer is not null).ToList();
        transactions.AddRange(database.OfType<DeliveryNote>().Where(x => x.SalesOrder is {} y && y == SalesOrder).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.Customer is not null));

        // Order and delivery postings for an item are summed and negated, so a remaining quantity
        // is positive. For example, an order posting of -10 and delivery postings of +4 and +6 sum
        // to 0, leaving nothing to deliver.
        var lines = transactions.Where(x => x.Qty is not null && x.InventoryItem is not null).GroupBy(x => x.InventoryItem!).Select(x => new {InventoryItem = x.Key, Qty = x.Sum(y => y.Qty!.Value) * -1}).ToArray().OrderByDescending(x => x.Qty).Select(x => new Tuple<InventoryItem, decimal>(x.InventoryItem, x.Qty)).ToArray();

        Rows = lines;
        Columns = GetColumns();

        BatchOperation = new BatchOperationConfiguration {Button = Strings.NewDeliveryNote};

        base.InnerGet3();
    }

    public byte[][] GetBase64(Tuple<InventoryItem, decimal>[] rows)
    {
        var collection = new List<byte[]?>();

        foreach (var (item1, item2) in rows)
        {
            // Only rows with a positive remaining quantity get a payload. Zero or negative rows
            // yield null at the same index, so they cannot feed the batch operation.
            if (item2 > 0)
            {
                using var memoryStream = new MemoryStream();

                Serializer.Serialize(memoryStream, new Tuple<Guid, decimal>(item1.Key, item2));

                collection.Add(memoryStream.ToArray());
            }
            else
            {
                collection.Add(null);
            }
        }

        // The result may hold null entries for rows that cannot be selected. The null-forgiving
        // operator only silences the compiler.
        return collection.ToArray()!;
    }

    [Default]
    [Guid("5040fd90-18bb-402f-8637-3493fb720671")]
    public string[] GetInventoryItem(Tuple<InventoryItem, decimal>[] rows)
    {
        return rows.Select(x => x.Item1.NameWithCode).ToArray();
    }

    [Default]
    [Guid("d505e32a-32c0-4eab-8e6d-c90d5c3d9f79")]
    public Tuple<decimal, BusinessTemplate>[] GetQtyToDeliver(Tuple<InventoryItem, decimal>[] rows)
    {
        var referrer = ToUrl();

        // Each quantity links to a drill-down table for the same order and item. The current URL
        // is passed so the user can return here.
        return rows.Select(x => new Tuple<decimal, BusinessTemplate>(x.Item2, new SalesOrderQtyToDeliverTransactions
        {
            FileID = FileID, InventoryItem = x.Item1.Key, SalesOrder = SalesOrder, Referrer = referrer
        })).ToArray();
    }

    protected override BusinessTemplate OnBatchOperation(byte[][] items)
    {
        // The single stored DeliveryNote acts as a template. It is deep-cloned so that the fields
        // set below never touch the stored instance.
        var deliveryNote = Serializer.DeepClone(ApplicationData.Get(FileID).Single<DeliveryNote>());

        deliveryNote.Customer = ApplicationData.Get(FileID).SingleOrDefault<SalesOrder>(SalesOrder)?.Customer;
        // This lookup needs the customer assigned on the line above. When the order or its
        // customer is not found, the delivery address is looked up with a null key.
        deliveryNote.DeliveryAddress = ApplicationData.Get(FileID).SingleOrDefault<Customer>(deliveryNote.Customer)?.DeliveryAddress;
        deliveryNote.SalesOrder = SalesOrder;

        var collection = new List<DeliveryNote.Line>();

        // Each item is a payload built by GetBase64 and holds an item key and a quantity. Lines
        // are added in the order the items arrive.
        for (var i = 0; i < items.Length; i++)
        {
            using var memoryStream = new MemoryStream(items[i]);

            var tuple = Serializer.Deserialize<Tuple<Guid, decimal>>(memoryStream);

            collection.Add(new DeliveryNote.Line
            {
                Item = tuple.Item1, Qty = tuple.Item2
            });
        }

        deliveryNote.Lines = collection.ToArray();

        using var memoryStream2 = new MemoryStream();

        Serializer.Serialize(memoryStream2, deliveryNote);

        return new DeliveryNoteForm
        {
            FileID = FileID, Data = memoryStream2.ToArray(), Referrer = ToUrl()
        };
    }
}
