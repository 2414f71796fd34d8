/*
 * Builds the table of Mushak61 entries for one file, read from ApplicationData by FileID and
 * sorted by FromDate. Each row links to Mushak61Form for editing and Mushak61View for viewing,
 * both keyed by the entry's Key. The title button opens a blank Mushak61Form for the same file.
 * The item cell's name is looked up across several item types.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s
{
	[ProtoContract]
	[NamespaceEntry]
	internal sealed class Mushak61s : Table
	{
		internal override string GetTitle() => Globalization.Strings.Mushak61s;
		protected override TitleButton[]? GetPrimaryButtons() =>
			[
				new()
				{
					Name = Globalization.Strings.NewMushak61,
					HttpHandler = new Mushak61Form
					{
						FileID = FileID
					}
				}
			];
		protected override Column[]? GetColumns() => [
			new("from")
			{
				Name = Globalization.Strings.FromDate
			},
			new("to")
			{
				Name = Globalization.Strings.ToDate
			},
			new("itemname")
			{
				Name = Globalization.Strings.ItemName
			},
			new("description")
			{
				Name = Globalization.Strings.Description
			}
		];
		protected override IEnumerable<Row> GetRows()
		{
			// Sorting by FromDate sets the display order, and ToArray lets the loop index the
			// entries and size htmlRows.
			var rows = ApplicationData.Get(FileID).OfType<Mushak61>().OrderBy(x => x.FromDate).ToArray();

			var htmlRows = new Row[rows.Length];
			for (var i = 0; i < htmlRows.Length; i++)
			{
				var values = ApplicationData.Get(FileID);
				// The item cell shows the first non-null name, checked in this order: inventory
				// item, kit, non-inventory item, then freight.
				var inventoryItem = values.SingleOrDefault<InventoryItem>(rows[i].Item);
				var nonInventoryItem = values.SingleOrDefault<NonInventoryItem>(rows[i].Item);
				var inventoryKit = values.SingleOrDefault<InventoryKit>(rows[i].Item);
				// Freight is matched by a fixed key rather than a lookup by Item. When the entry's
				// Item equals that key, the file's only FreightInItem supplies the name.
				var freight = rows[i].Item == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? values.Single<FreightInItem>() : null;

				htmlRows[i] = new Row
				{
					Edit = new Mushak61Form
					{
						FileID = FileID,
						Key = rows![i].Key
					},
					View = new Mushak61View
					{
						FileID = FileID,
						Key = rows![i].Key
					},
					Cells =
					[
						new()
						{
							Value = rows[i].FromDate
						},
						new()
						{
							Value = rows[i].ToDate
						},
						new()
						{
							Value = inventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freight?.GetNameWithCode()
						},
						new()
						{
							Value = rows[i].Description
						},
					]
				};
			}
			return htmlRows;
		}
	}
}
