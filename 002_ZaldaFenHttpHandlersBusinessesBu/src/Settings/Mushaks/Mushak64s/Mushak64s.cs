/*
 * Lists a business file's Mushak64 records as a table ordered by reference, with a primary button
 * that opens a blank form for a new record. Each row carries edit and view handlers keyed by that
 * record. Each row also shows a contractor name, which comes from a customer, a supplier or the
 * free-text contact, depending on the record's contractor kind.
 */
using HttpFramework;
using ProtoBuf;
using ZaldaFen.Extensions;
using System.Collections.Generic;
using ZaldaFen.Attributes;
using TwoAccountsWebdotNet;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s
{
	[ProtoContract]
	[NamespaceEntry]
	internal sealed class Mushak64s : Table
	{
		internal override string GetTitle()
		{
			return Strings.Mushak64s;
		}

		internal override bool IsEmpty(Extensions.TabsExtensions.Item[] tabs)
		{
			// The table counts as empty only when the file holds no Mushak64 at all. The tabs
			// argument is not consulted.
			return !ApplicationData.Get(FileID).OfType<Mushak64>().Any();
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton
				{
					Name = Strings.NewMushak64,
					HttpHandler = new Mushak64Form
					{
						FileID = FileID,
					},
				},
			};
		}

		protected override Column[] GetColumns()
		{
			return new []
			{
				new Column("reference") { Name = Strings.Reference },
				new Column("contractor") { Name = Strings.Contractor },
				new Column("description") { Name = Strings.Description },
			};
		}

		protected override IEnumerable<Row> GetRows()
		{
			Mushak64[] items = ApplicationData.Get(FileID).OfType<Mushak64>().OrderBy(x => x.Reference).ToArray();
			Row[] rows = new Row[items.Length];

			for ( int i = 0; i < rows.Length; i++ )
			{
				rows[i] = new Row();
				// The name stays empty when the contractor kind matches none of the three names.
				// It becomes null when the referenced customer or supplier is not found in the
				// file.
				string contractor = "";
				if(items[i].Contractor.ToString() == "Customer")
				{
					contractor = ApplicationData.Get(FileID).SingleOrDefault<Customer>(items[i].Customer)?.Name;
				}
				if(items[i].Contractor.ToString() == "Supplier")
				{
					contractor = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(items[i].Supplier)?.Name;
				}
				if(items[i].Contractor.ToString() == "Other")
				{
					contractor = items[i].Contact;
				}
				rows[i].Edit = new Mushak64Form
				{
					FileID = FileID,
					Key = items[i].Key,
				};
				rows[i].View = new Mushak64View
				{
					FileID = FileID,
					Key = items[i].Key,
				};

				// The order of these cells must match the three columns returned by GetColumns.
				rows[i].Cells = new Cell[]
				{
					new Cell { Value = items[i].Reference },
					new Cell { Value = contractor },
					new Cell { Value = items[i].Description },
				};
			}

			return rows;
		}
	}
}
