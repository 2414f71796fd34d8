/*
 * Builds the settings table of Mushak621 records for one file: a title, a button that opens a
 * blank Mushak621Form, four columns, and one row per record sorted by FromDate. Each row resolves
 * its item's name by looking the record's Item key up among several item types.
 */
#nullable enable

#region Using Directives

using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

#endregion

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak621s;

[ProtoContract]
[Attributes.NamespaceEntry]
sealed class Mushak621s : Table
{
	internal override string GetTitle() => Strings.Mushak621s;

	protected override Table.TitleButton[]? GetPrimaryButtons() => new Table.TitleButton[]
	{
		new()
		{
			Name = Strings.NewMushak621,
			HttpHandler = new Mushak621Form() { FileID = FileID }
		}
	};

	protected override Column[]? GetColumns() => new Column[]
	{
		new("from") { Name = Strings.FromDate },
		new("to") { Name = Strings.ToDate },
		new("itemname") { Name = Strings.ItemName },
		new("description") { Name = Strings.Description }
	};

	protected override IEnumerable<Row>? GetRows()
	{
		// OrderBy is a stable sort, so records with equal FromDate keep their stored order.
		Model.Mushak621[] mushak621s = ApplicationData.Get(FileID).OfType<Model.Mushak621>().OrderBy(x => x.FromDate).ToArray();
		Row[] rows = new Row[mushak621s.Length];

		for (int i = 0; i < rows.Length; i++)
		{
			Database database = ApplicationData.Get(FileID);
			Model.InventoryItem? inventoryItem = database.SingleOrDefault<Model.InventoryItem>(mushak621s[i].Item);
			Model.NonInventoryItem? nonInventoryItem = database.SingleOrDefault<Model.NonInventoryItem>(mushak621s[i].Item);
			Model.InventoryKit? inventoryKit = database.SingleOrDefault<Model.InventoryKit>(mushak621s[i].Item);
			// Freight-in is matched by a fixed GUID, not by key lookup, and the file's single
			// FreightInItem then supplies the name.
			Model.FreightInItem? freightInItem = mushak621s[i].Item == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? database.Single<Model.FreightInItem>() : null;

			rows[i] = new Row();
			rows[i].Edit = new Mushak621Form() { FileID = FileID, Key = mushak621s[i].Key };
			rows[i].View = new Mushak621View() { FileID = FileID, Key = mushak621s[i].Key };
			// Cells must follow GetColumns order; the name falls back from inventory item to kit,
			// non-inventory item, then freight-in.
			rows[i].Cells = new Cell[]
			{
				new() { Value = mushak621s[i].FromDate },
				new() { Value = mushak621s[i].ToDate },
				new() { Value = inventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freightInItem?.GetNameWithCode() },
				new() { Value = mushak621s[i].Description }
			};
		}

		return rows;
	}
}
