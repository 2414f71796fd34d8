/*
 * Builds a table of one inventory item's quantity on hand per inventory location, taken from the
 * general ledger. GetRows keeps the item's ledger lines with a nonzero quantity and drops tax and
 * automatic cost-of-goods lines. It then narrows them by the item's receive and deliver tracking
 * flags. The remaining lines are grouped by location and summed, and each row drills down to the
 * transaction list for the same item and location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
	[ProtoContract]
    internal sealed class InventoryItemObsoleteQtyOnHand : Table
	{
		/// <summary>
		/// Key of the item being reported; it is passed unchanged to each drill-down row.
		/// </summary>
		[ProtoMember(1)]
		public Guid InventoryItem;

		internal override string GetTitle()
		{
			return $"{ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode} — {Strings.InventoryLocation}";
		}

        protected override Column[] GetColumns()
        {
			return new Column[]
			{
				new Column("inventoryLocation") { Name = Strings.InventoryLocation },
                new Column("qtyOnHand") { Name = Strings.QtyOnHand, Type = typeof(int), IsBold = true, Sum = true, Banner = true }
			};
        }

        protected override IEnumerable<Row> GetRows()
        {
			IEnumerable<GeneralLedgerTransaction> transactions = new GeneralLedger(FileID).Where(x => x.IsTaxTransaction == false 
				&& x.IsAutomaticCostOfGoodsSalesTransaction == false && x.InventoryItem?.Key == InventoryItem && x.Qty.HasValue == true && x.Qty.Value != decimal.Zero);

			InventoryItem inventoryItem = ApplicationData.Get(FileID).SingleOrDefault<InventoryItem>(InventoryItem);

			// An item key that matches no item gives an empty table.
			if (inventoryItem == null)
				return new Row[0];

			// When quantities are tracked to receive or to deliver, lines tied to a supplier or a
			// customer are dropped. With neither flag set, goods receipts and delivery notes are
			// dropped instead.
			if (inventoryItem.TrackQuantityToReceive == true && inventoryItem.TrackQuantityToDeliver == true)
			{
				transactions = transactions.Where(x => x.Supplier == null && x.Customer == null);
			}
			else if (inventoryItem.TrackQuantityToReceive == true)
			{
				transactions = transactions.Where(x => x.Supplier == null);
			}
			else if (inventoryItem.TrackQuantityToDeliver == true)
			{
				transactions = transactions.Where(x => x.Customer == null);
			}
			else
			{
				transactions = transactions.Where(x => !(x.Transaction is GoodsReceipt) && !(x.Transaction is DeliveryNote));
			}

			var groups = transactions
				.GroupBy(x => x.InventoryLocation)
				.Select(x => new Tuple<InventoryLocation, decimal>(x.Key, x.Sum(y => y.Qty.Value)))
				.ToArray();

			List<Row> rows = new List<Row>();

			// Largest totals come first. For example, a location with +5 and -2 totals 3 and is
			// listed after a location totalling 10.
			foreach (var group in groups.OrderByDescending(x => x.Item2))
			{
				Row t = new Row();

				t.Cells = new Cell[]
				{
					new Cell { Value = group.Item1 == null ? Strings.UnspecifiedLocation : group.Item1.Name, IsFlagged = group.Item1 == null },
					new Cell { Value = group.Item2, HttpHandler = new InventoryItemObsoleteQtyOnHandTransactions { FileID = FileID, InventoryItem = InventoryItem, InventoryLocation = group.Item1?.Key } }
				};

				rows.Add(t);
			}

			return rows;
        }
    }
}
