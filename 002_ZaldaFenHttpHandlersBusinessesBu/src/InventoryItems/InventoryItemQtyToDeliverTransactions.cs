/*
 * Lists, for one inventory item and one sales order, each delivery note that delivered that item
 * and the quantity it delivered. InnerGet4 builds the rows from the file's database and stores
 * them in the context, then calls the base. The column getters and the edit and view builders each
 * map one row array to one value or form per row, in row order, so the columns line up.
 * InventoryItem and SalesOrder are serialized for ProtoBuf and JSON.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
    [ProtoContract]    
    internal sealed class InventoryItemQtyToDeliverTransactions : NakedObjectsWithCustomFields<Tuple<DeliveryNote, decimal>>
    {
        [ProtoMember(1)]
        [Newtonsoft.Json.JsonProperty("inventoryItem")]
        public Guid InventoryItem;
        
        [ProtoMember(2)]
        [Newtonsoft.Json.JsonProperty("salesOrder")]
        public Guid SalesOrder;
                
        internal override string GetTitle() => Strings.DeliveryNotes;

        protected override void InnerGet4(Context context)
        {
            Database database = ApplicationData.Get(FileID);

            // Takes the delivery notes tied to this sales order and expands them into their ledger
            // transactions. It keeps only transactions for this item that have a quantity and no
            // customer, then sums them per delivery note. For example, transactions of -3 and -2
            // on one note become a single entry of -5.
            var x = (
                from y in database.OfType<DeliveryNote>().Where(x => x.SalesOrder.HasValue && x.SalesOrder.Value == SalesOrder)
                from z in y.GetGeneralLedgerTransactions(database)
                where z.InventoryItem?.Key == InventoryItem && z.Qty.HasValue
                where z.Customer is null
                group z by z.DeliveryNote into g
                select new { DeliveryNote = g.Key, Qty = g.Sum(x => x.Qty.Value) }
                )
                .ToDictionary(x => x.DeliveryNote, x => x.Qty);

                // Negates each sum, so the -5 above shows as 5.
                context.Set<Array>(x.Select(x => new Tuple<DeliveryNote, decimal>(x.Key, x.Value * -1))
                    .ToArray());

                // Runs only after the rows are stored in the context.
                base.InnerGet4(context);
        }

        public override BusinessTemplate[] GetEdit(Tuple<DeliveryNote, decimal>[] rows)
        {
            // Each form gets this list's URL as its Referrer.
            string referrer = this.ToUrl();
            
            var x = rows.Select(x => new Business.DeliveryNotes.DeliveryNoteForm
            {
                FileID = FileID,
                Key = x.Item1.Key,
                Referrer = referrer
            })
            .ToArray();

            return x;
        }

        public override BusinessTemplate[] GetView(Tuple<DeliveryNote, decimal>[] rows)
        {
            string referrer = this.ToUrl();

            var x = rows.Select(x => new Business.DeliveryNotes.DeliveryNoteView
            {
                FileID = FileID,
                Key = x.Item1.Key,
                Referrer = referrer
            })
                .ToArray();

            return x;
        }

        [Default]
        [MinWidth]
        [Center]
        [WhitespaceNoWrap]
        public DateTime[] GetDeliveryDate(Tuple<DeliveryNote, decimal>[] rows)
            => rows.Select(x => x.Item1.DeliveryDate).ToArray();

        [Default]
        [NakedObjectsWithSorting.PaddedSorting]
        public string[] GetReference(Tuple<DeliveryNote, decimal>[] rows)
            => rows.Select(x => x.Item1.Reference).ToArray();

        [Default]        
        public NamedObject[] GetCustomer(Tuple<DeliveryNote, decimal>[] rows)
        {
            Database database = ApplicationData.Get(FileID);
            // Does one customer lookup per row, keyed by the delivery note's Customer value.
            var x = rows.Select(x => database.SingleOrDefault<Customer>(x.Item1.Customer)).ToArray();

            return x;
        }

        [Default]
        [Bold]
        [Right]
        [NakedObjectsWithColumnTotals.Sum]
        public decimal[] GetQtyDelivered(Tuple<DeliveryNote, decimal>[] rows) 
            => rows.Select(x => x.Item2).ToArray();
    }
}
