/*
 * Lists the inventory value summary reports stored in one file as a table of from date, to date
 * and description. Each row links to an edit form and a view, both keyed by the report's Key. A
 * primary button opens a blank form for a new report. Every handler gets this list's FileID, so
 * all of them work on the same file's data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryValueSummary
{
	[ProtoContract()]
	sealed class InventoryValueSummaryList : Table
	{
		internal override string GetTitle()
		{
			return Strings.InventoryValueSummary;
		}

		protected override Column[] GetColumns()
		{
			return new Column[]
			{
				new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
				new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
				new Column("description") { Name = Strings.Description, Type = typeof(string) },
			};
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton()
				{
					Name = Strings.NewReport,
					HttpHandler = new InventoryValueSummaryForm()
					{
						FileID = FileID
					}
				}
			};
		}

		protected override IEnumerable<Row> GetRows()
		{
			// Rows are sorted by FromDate in ascending order and built into an array. Each row's
			// cells follow the order of the columns from GetColumns.
			return ApplicationData.Get(FileID)
				.OfType<TwoAccountsWebdotNet.Model.InventoryValueSummary>()
				.OrderBy(x => x.FromDate)
				.Select(x => new Row()
				{
					Edit = new InventoryValueSummaryForm()
					{
						FileID = FileID,
						Key = x.Key,
					},
					View = new InventoryValueSummaryView()
					{
						FileID = FileID,
						Key = x.Key,
					},
					Cells = new Cell[]
					{
						new Cell() { Value = x.FromDate },
						new Cell() { Value = x.ToDate },
						new Cell() { Value = x.Description },
					}
				})
				.ToArray();
		}
	}
}
