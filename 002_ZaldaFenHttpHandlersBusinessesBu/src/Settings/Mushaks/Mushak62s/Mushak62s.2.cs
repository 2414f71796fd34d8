/*
 * Lists the Mushak62 records of one file as a table and supplies the form used to create or edit
 * them. Mushak62s reads the records from ApplicationData by its FileID, sorts them by FromDate and
 * builds one row per record. Each row carries edit and view handlers bound to the same FileID and
 * record Key. Mushak62Form passes request handling straight to its base form.
 */
using FastMember;
using HttpFramework;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s;

/// <summary>
/// Represents literally a form part of the web page.
/// </summary>
[ZaldaFen.Attributes.SettingsItemScreenshotAttribute("fa-scroll-old", "Mushak62s")]
[ProtoBuf.ProtoContract()]
[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "<Pending>")]
[SuppressMessage("ReSharper", "MemberCanBeMadeStatic.Global", Justification = "<Pending>")]
sealed class Mushak62Form : NakedVueForm<Mushak62>
{
	/// <summary>
	/// Adds no behaviour of its own; the result is exactly what the base form returns.
	/// </summary>
	public override System.Threading.Tasks.Task ProcessRequest()
	{
		return base.ProcessRequest();
	}
}

/// <summary>
/// Represents all items in a table.
/// </summary>
[ProtoBuf.ProtoContract()]
[SuppressMessage("Performance", "CA1812:Avoid uninstantiated internal classes", Justification = "<Pending>")]
[SuppressMessage("Performance", "CA1822:Mark members as static", Justification = "<Pending>")]
[ZaldaFen.Attributes.NamespaceEntry()]
sealed class Mushak62s : Table
{
	internal override string GetTitle()
		=> Strings.Mushak62s;

	/// <summary>
	/// The tabs argument is ignored; the table counts as empty when the file holds no Mushak62
	/// record at all.
	/// </summary>
	internal override bool IsEmpty(ZaldaFen.Extensions.TabsExtensions.Item[] tabs)
		=> !ApplicationData.Get(this.FileID).OfType<Mushak62>().Any();

	/// <summary>
	/// The new-record form gets a FileID but no Key, unlike the row edit forms built in GetRows.
	/// </summary>
	protected override TitleButton[] GetPrimaryButtons() => [
		new TitleButton
		{
			Name = Strings.NewMushak62,
			HttpHandler = new Mushak62Form
			{
				FileID = this.FileID
			}
		}
	];

	/// <summary>
	/// Column order must match the order of the cells built in GetRows, since each cell fills the
	/// column at the same position.
	/// </summary>
	protected override Column[] GetColumns() => [
		new Column("from")
		{
			Name = Strings.FromDate
		},
		new Column("to")
		{
			Name = Strings.ToDate
		},
		new Column("itemname")
		{
			Name = Strings.ItemName
		},
		new Column("description")
		{
			Name = Strings.Description
		}
	];

	protected override IEnumerable<Row> GetRows()
	{
		// Sorting by FromDate makes the rows appear in date order.
		Mushak62[] mushak62s = ApplicationData.Get(this.FileID).OfType<Mushak62>().OrderBy(x => x.FromDate).ToArray();
		Row[] rows = new Row[mushak62s.Length];

		for (int i = 0; i < rows.Length; ++i)
		{
			Database database = ApplicationData.Get(this.FileID);
			// The same item key is looked up as three item types; SingleOrDefault yields null for
			// each type that has no match.
			InventoryItem? inventoryItem = database.SingleOrDefault<InventoryItem>(mushak62s[i].Item);
			NonInventoryItem? nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(mushak62s[i].Item);
			InventoryKit? inventoryKit = database.SingleOrDefault<InventoryKit>(mushak62s[i].Item);
			// The single FreightInItem is read only when the key equals this fixed Guid.
			FreightInItem? freightInItem =
				mushak62s[i].Item is { } item && item == new Guid("4113e702-25b2-4673-b99f-5f26efe31097")
				? database.Single<FreightInItem>()
				: null;
			// The item cell uses the first name found, in the order inventory item, kit,
			// non-inventory item, freight item, and stays null if none match.
			rows[i] = new Row
			{
				Edit = new Mushak62Form
				{
					FileID = this.FileID,
					Key = mushak62s[i].Key
				},
				View = new Mushak62View
				{
					FileID = this.FileID,
					Key = mushak62s[i].Key
				},
				Cells = [
					new Cell
					{
						Value = mushak62s[i].FromDate
					},
					new Cell
					{
						Value = mushak62s[i].ToDate
					},
					new Cell
					{
						Value = inventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? freightInItem?.GetNameWithCode()
					},
					new Cell
					{
						Value = mushak62s[i].Description
					}
				]
			};
		}

		return rows;
	}
}
