/*
 * Lists every Mushak66 record in the current file as a table ordered by Reference, with a title
 * button that opens an empty Mushak66Form for a new record. Each row gets an edit form and a
 * Mushak66View, both built from the same FileID and the record's Key. Each row also looks up the
 * linked supplier and purchase invoice by key, and a missing one leaves its cell empty instead of
 * failing.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak66s;

using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Attributes;

[ProtoContract]
[NamespaceEntry]
internal sealed class Mushak66s : Table
{
	internal override string GetTitle() => Strings.Mushak66s;

	protected override TitleButton[] GetPrimaryButtons() => new[] {new TitleButton {Name = Strings.NewMushak66, HttpHandler = new Mushak66Form { FileID = this.FileID } } };

	protected override Column[] GetColumns()
		=> new Column[] {
			new Column("date") { Name = Strings.Date },
		new Column("reference") { Name = Strings.Reference },
		new Column("description") { Name = Strings.Description },
		    new Column("supplier") { Name = Strings.Supplier },
		    new Column("Purchase Invoice") { Name = Strings.PurchaseInvoice },
		};

	protected override IEnumerable<Row> GetRows()
	{
		// Sorting here fixes the display order; records with the same Reference keep the order in
		// which OfType returned them.
		var Mushak66s = ApplicationData.Get(this.FileID).OfType<Mushak66>().OrderBy(x => x.Reference).ToArray();
		var rows = new Row[Mushak66s.Length];
		
		for (var i = 0; i < rows.Length; i++)
		{
			rows[i] = new Row();
			rows[i].Edit = new Mushak66Form { FileID = this.FileID, Key = Mushak66s[i].Key };
			rows[i].View = new Mushak66View { FileID = FileID, Key = Mushak66s[i].Key };
			// Cell order must match GetColumns: date, reference, description, supplier name,
			// purchase invoice name.
			rows[i].Cells = new []
			{
				new Cell { Value = Mushak66s[i].Date },
				new Cell { Value = Mushak66s[i].Reference },
				new Cell { Value = Mushak66s[i].Description },
				new Cell { Value = ApplicationData.Get(this.FileID).SingleOrDefault<Supplier>(Mushak66s[i].Supplier)?.Name },
				new Cell { Value = ApplicationData.Get(this.FileID).SingleOrDefault<PurchaseInvoice>(Mushak66s[i].PurchaseInvoice)?.GetName() }
				};
		}

		return rows;
	}
}
