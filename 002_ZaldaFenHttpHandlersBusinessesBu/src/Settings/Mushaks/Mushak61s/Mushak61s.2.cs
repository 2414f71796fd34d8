/*
 * Lists one FileID's Mushak61 records as a settings table, with a button that opens Mushak61Form
 * to add one. Each row gets an edit form and a Mushak61View keyed by the record's Key, plus cells
 * for the date range, the item's name with code and the description. The table counts as empty
 * when that database holds no Mushak61.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s {
	[NamespaceEntry]
	[ProtoContract]
	internal sealed class Mushak61s : Table {
		internal override string GetTitle() => Strings.Mushak61s;
		internal override bool IsEmpty(TabsExtensions.Item[] tabs) => !ApplicationData.Get(FileID).OfType<Mushak61>().Any();

		protected override TitleButton[] GetPrimaryButtons() => [
			new TitleButton() {
				Name = Strings.NewMushak61,
				HttpHandler = new Mushak61Form() { FileID = FileID }
			}
		];

		protected override Column[] GetColumns() => [
			new Column("from") { Name = Strings.FromDate },
			new Column("to") { Name = Strings.ToDate },
			new Column("itemname") { Name = Strings.ItemName },
			new Column("description") { Name = Strings.Description }
		];

		protected override IEnumerable<Row> GetRows() {
			// Sorting by FromDate here fixes the row order; the rows array is then filled index
			// for index from this array.
			Mushak61[] mushak61s = [.. ApplicationData.Get(FileID)
				.OfType<Mushak61>()
				.OrderBy(x => x.FromDate)];
			Row[] rows = new Row[mushak61s.Length];

			for (int i = 0; i < rows.Length; i++) {
				Database database = ApplicationData.Get(FileID);
				InventoryItem inventoryItem = database.SingleOrDefault<InventoryItem>(mushak61s[i].Item);
				NonInventoryItem nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(mushak61s[i].Item);
				InventoryKit inventoryKit = database.SingleOrDefault<InventoryKit>(mushak61s[i].Item);
				// Only an Item equal to this fixed GUID resolves to the database's single
				// FreightInItem; any other Item leaves freight null.
				FreightInItem freight = mushak61s[i].Item == Guid.Parse("4113e702-25b2-4673-b99f-5f26efe31097") ? database.Single<FreightInItem>() : null;
				
				rows[i] = new Row();
				rows[i].Edit = new Mushak61Form() { FileID = FileID, Key = mushak61s[i].Key };
				rows[i].View = new Mushak61View() { FileID = FileID, Key = mushak61s[i].Key };
				// The item cell takes the first match in the order inventory item, kit,
				// non-inventory item, freight; if none matches, the cell's value is null.
				rows[i].Cells = [
					new Cell() { Value = mushak61s[i].FromDate },
					new Cell() { Value = mushak61s[i].ToDate },
					new Cell() { Value = inventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freight?.GetNameWithCode() },
					new Cell() { Value = mushak61s[i].Description },
				];
			}

			return rows;
		}
	}
}
