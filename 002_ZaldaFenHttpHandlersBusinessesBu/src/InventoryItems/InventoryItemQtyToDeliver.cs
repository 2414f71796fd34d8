/*
 * Lists, for one inventory item, each sales order that ordered or delivered it, with the quantity
 * ordered, delivered and still to deliver. InnerGet4 builds the rows from the ledger transactions
 * of sales orders and delivery notes and hands them to the context before the base class runs.
 * Each Get method then turns the same row array into one column. The edit and view actions open
 * the row's sales order, and the delivered column links to the matching transactions.
 */
using ProtoBuf;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using ZaldaFen.Attributes;
using System.Dynamic;
using ZaldaFen.HttpHandlers.Businesses.Business.Customers;
using ZaldaFen.HttpHandlers.Businesses.Business.SalesOrders;
using ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Linq;
using Google.Apis.Drive.v3;
using MimeKit;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems {
    /// <summary>
    /// Each row is a tuple of the sales order, its quantity on order (Item2) and its quantity
    /// delivered (Item3), both already sign-flipped in InnerGet4.
    /// </summary>
    [ProtoContract]
    [GuidAttribute("69b47eed-285e-4a29-b4ab-f2f859b59bfd")]
    [Title(new string[] { "InventoryItems", "QtyToDeliver" })]
    [TabScreenshot("fa-inventory", "InventoryItems")]
    [ColumnScreenshot("QtyToDeliver", 5)]
    [Columns]
    internal sealed class InventoryItemQtyToDeliver : NakedObjectsWithCustomFields<Tuple<SalesOrder, decimal, decimal>>
    {
        // Key of the inventory item that every query filters on, kept in the protobuf and JSON
        // forms of the screen.
        [ProtoMember(1)]
        [JsonProperty("inventoryItem")]
        public Guid InventoryItem;

        protected override void InnerGet4(Context context)
        {
            var database = ApplicationData.Get(FileID);

            // Sums, per sales order, the quantities of its ledger transactions that carry this
            // item, skipping those with no quantity.
            Dictionary<SalesOrder, decimal> salesOrders = database.OfType<SalesOrder>().SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty != null).GroupBy(x => x.SalesOrderAsTransaction).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));

            // Only delivery notes tied to a sales order are counted, and only their lines without
            // a customer. Totals are keyed by the sales order's Guid, not by the order object.
            Dictionary<Guid, decimal> deliveryNotes = database.OfType<DeliveryNote>().Where(x => x.SalesOrder != null).SelectMany(x => x.GetGeneralLedgerTransactions(database)).Where(x => x.InventoryItem?.Key == InventoryItem && x.Qty != null).Where(x => x.Customer == null).GroupBy(x => x.DeliveryNote.SalesOrder.Value).ToDictionary(x => x.Key, x => x.Sum(y => y.Qty.Value));

            // Adds delivered-only orders with zero ordered so they still get a row. A key that
            // matches no sales order is skipped.
            foreach (var d in deliveryNotes)
            {
                SalesOrder salesOrder = database.SingleOrDefault<SalesOrder>(d.Key);

                if (salesOrder != null && !salesOrders.ContainsKey(salesOrder))
                {
                    salesOrders.Add(salesOrder, 0);
                }
            }

            // Both sums are negated. For example, order lines summing to -10 and delivery lines
            // summing to -4 give a row of 10 on order and 4 delivered. An order with no delivery
            // gets 0 delivered.
            context.Set<Array>(salesOrders.Select(x => new Tuple<SalesOrder, decimal, decimal>(x.Key, x.Value * -1, (deliveryNotes.TryGetValue(x.Key.Key, out decimal value) ? value * -1 : 0))).ToArray());

            base.InnerGet4(context);
        }


        public override BusinessTemplate[] GetEdit(Tuple<SalesOrder, decimal, decimal>[] rows)

        {
            var referrer = ToUrl();
            var result = rows.Select(x => new SalesOrderForm() { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();

            return result;
        }


        public override BusinessTemplate[] GetView(Tuple<SalesOrder, decimal, decimal>[] rows)

        {
            var referrer = ToUrl();
            var result = rows.Select(x => new SalesOrderView() { FileID = FileID, Key = x.Item1.Key, Referrer = referrer }).ToArray();

            return result;
        }

        [Default, MinWidth, Center, WhitespaceNoWrap]
        public DateTime[] GetDate(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.Date).ToArray();
        }

        [PaddedSorting, Default]
        public string[] GetSalesOrder(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item1.GetTransactionName()).ToArray();
        }

        [Default]
        public NamedObject[] GetInventoryItem(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            var database = ApplicationData.Get(FileID);

            // Every row shows the same item, the one this screen is filtered on.
            return rows.Select(x => database.SingleOrDefault<InventoryItem>(InventoryItem)).ToArray();
        }

        [Default]
        public NamedObject[] GetCustomer(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            var database = ApplicationData.Get(FileID);

            return rows.Select(x => database.SingleOrDefault<Customer>(x.Item1.Customer)).ToArray();
        }

        [Default, Center, Sum]
        public decimal[] GetQtyOnOrder(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            return rows.Select(x => x.Item2).ToArray();
        }

        [Default, Center, Sum]
        public Tuple<decimal, BusinessTemplate>[] GetQtyDelivered(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            var referrer = ToUrl();

            // Each delivered quantity carries a link to the transactions for this item and this
            // row's sales order.
            return rows.Select(x => new Tuple<decimal, BusinessTemplate>(x.Item3, new InventoryItemQtyToDeliverTransactions() { FileID = FileID, InventoryItem = InventoryItem, SalesOrder = x.Item1.Key, Referrer = referrer })).ToArray();
        }

        [Default, Center, Sum, Bold]
        public decimal[] GetQtyToDeliver(Tuple<SalesOrder, decimal, decimal>[] rows)
        {
            // Ordered minus delivered: 10 - 4 gives 6, and the result goes negative when more was
            // delivered than ordered.
            return rows.Select(x => x.Item2 - x.Item3).ToArray();
        }

    }

}
