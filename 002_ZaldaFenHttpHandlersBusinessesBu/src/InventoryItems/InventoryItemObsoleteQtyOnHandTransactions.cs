/*
 * Lists the individual general ledger lines that make up an inventory item's quantity on hand at
 * one location. The filters match those of the per-location summary, including the same
 * tracking-flag branch, so the quantities listed here add up to that summary row. Each row links
 * to view and edit handlers for its source transaction.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.InventoryItems
{
	[ProtoContract]
    internal sealed class InventoryItemObsoleteQtyOnHandTransactions : Table
	{
		[ProtoMember(1)]
		public Guid InventoryItem;

		/// <summary>
		/// Null selects lines with no location, because a missing location's key compares equal to
		/// a null key; the unspecified-location summary row drills down this way.
		/// </summary>
		[ProtoMember(2)]
		public Guid? InventoryLocation;

		internal override string GetTitle()
		{
			// With a location, the title is only the location name. Without one, it names the item
			// and the quantity-on-hand heading.
			if (InventoryLocation.HasValue)
				return ApplicationData.Get(FileID)?.SingleOrDefault<InventoryLocation>(InventoryLocation)?.Name;

			return $"{ApplicationData.Get(FileID)?.SingleOrDefault<InventoryItem>(InventoryItem)?.NameWithCode} — {Strings.QtyOnHand}";
		}

        protected override Column[] GetColumns()
        {
			return new Column[]
			{
				new Column("date") { Name = Strings.Date, Type = typeof(DateTime) },
                new Column("transaction") { Name = Strings.Transaction },
                new Column("bankAccount") { Name = Strings.BankAccount, IsOptional = true },
                new Column("customer") { Name = Strings.Customer, IsOptional = true },
                new Column("supplier") { Name = Strings.Supplier, IsOptional = true },
                new Column("description") { Name = Strings.Description },
                new Column("qtyOnHand") { Name = Strings.QtyOnHand, Type = typeof(int), IsBold = true, Sum = true, Banner = true, Balance = true }
			};
        }

        protected override IEnumerable<Row> GetRows()
        {
			// Newest lines come first. On the same date, negative quantities come first, because
			// true sorts above false in descending order.
			GeneralLedgerTransaction[] transactions = new GeneralLedger(FileID).Where(x => x.IsTaxTransaction == false 
				&& x.IsAutomaticCostOfGoodsSalesTransaction == false && x.InventoryItem?.Key == InventoryItem 
				&& x.InventoryLocation?.Key == InventoryLocation && x.Qty.HasValue == true && x.Qty.Value != decimal.Zero)
				.OrderByDescending(x => x.Date)
				.ThenByDescending(x => x.Qty.Value < 0)
				.ToArray();

			InventoryItem inventoryItem = ApplicationData.Get(FileID).SingleOrDefault<InventoryItem>(InventoryItem);

			if (inventoryItem == null)
				return new Row[0];

			// Filtering after sorting keeps the date order, since Where preserves sequence.
			if (inventoryItem.TrackQuantityToReceive == true && inventoryItem.TrackQuantityToDeliver == true)
			{
				transactions = transactions.Where(x => x.Supplier == null && x.Customer == null).ToArray();
			}
			else if (inventoryItem.TrackQuantityToReceive == true)
			{
				transactions = transactions.Where(x => x.Supplier == null).ToArray();
			}
			else if (inventoryItem.TrackQuantityToDeliver == true)
			{
				transactions = transactions.Where(x => x.Customer == null).ToArray();
			}
			else
			{
				transactions = transactions.Where(x => !(x.Transaction is GoodsReceipt) && !(x.Transaction is DeliveryNote)).ToArray();
			}

			Row[] rows = new Row[transactions.Length];

			for (int i = 0; i < rows.Length; i++)
			{
				GeneralLedgerTransaction t = transactions[i];

				Row r = new Row();

				// The edit and view handlers come from the source transaction, not from the ledger
				// line.
				r.Edit = TransactionViewer.GetEditHandler(FileID, t.Transaction);
				r.View = TransactionViewer.GetViewHandler(FileID, t.Transaction);
				
				// The description prefers the transaction line's own text and falls back to the
				// transaction's. Negative quantities are flagged.
				r.Cells = new Cell[]
				{
					new Cell { Value = t.Date },
					new Cell { Value = t.Transaction.GetTransactionName() },
					new Cell { Value = t.BankAccount?.GetName() },
					new Cell { Value = t.Customer?.GetName() },
					new Cell { Value = t.Supplier?.GetName() },
					new Cell { Value = t.TransactionLine?.GetDescriptionOrNull(t.Transaction) ?? t.Transaction.GetDescriptionOrNull() },
					new Cell { Value = t.Qty.Value, IsFlagged = t.Qty.Value < 0 }
				};

				rows[i] = r;
			}

			return rows;
        }
    }
}
