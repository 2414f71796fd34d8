/*
 * Lists every Mushak65 record in the current file as a table ordered by Reference, with a title
 * button that opens an empty Mushak65Form for a new record. Each row gets an edit form and a
 * Mushak65View built from the same FileID and record Key. Each row also looks up the linked
 * inventory transfer by key to show its Reference, and a missing transfer leaves that cell empty.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak65s;

using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Attributes;

[ProtoContract]
[NamespaceEntry]
internal sealed class Mushak65s : Table
{
	internal override string GetTitle() => Strings.Mushak65s;

	protected override TitleButton[] GetPrimaryButtons() => new[] {new TitleButton {Name = Strings.NewMushak65, HttpHandler = new Mushak65Form { FileID = this.FileID } } };

	protected override Column[] GetColumns()
		=> new Column[] { new Column("issuedate") { Name = Strings.IssueDate },
		new Column("reference") { Name = Strings.Reference },
		new Column("inventorytransfer") { Name = Strings.InventoryTransfer },
		new Column("description") { Name = Strings.Description } };

	protected override IEnumerable<Row> GetRows()
	{
		// Sorting by Reference fixes the row order; the issue date is shown but not used for
		// ordering.
		var Mushak65s = ApplicationData.Get(this.FileID).OfType<Mushak65>().OrderBy(x => x.Reference).ToArray();
		var rows = new Row[Mushak65s.Length];
		
		for (var i = 0; i < rows.Length; i++)
		{
			rows[i] = new Row();
			rows[i].Edit = new Mushak65Form { FileID = this.FileID, Key = Mushak65s[i].Key };
			rows[i].View = new Mushak65View { FileID = FileID, Key = Mushak65s[i].Key };
			// Cell order must match GetColumns: issue date, reference, inventory transfer
			// reference, description.
			rows[i].Cells = new []
			{
				new Cell { Value = Mushak65s[i].IssueDate },
				new Cell { Value = Mushak65s[i].Reference },
				new Cell { Value = ApplicationData.Get(this.FileID).SingleOrDefault<InventoryTransfer>(Mushak65s[i].InventoryTransfer)?.Reference },
				new Cell { Value = Mushak65s[i].Description }
				};
		}

		return rows;
	}
}
