/*
 * Lists the file's statements of changes in equity as a table with one row per report, sorted by
 * the earliest period start. Each row holds a date span and a description, and links to
 * StatementOfChangesInEquityForm for editing and StatementOfChangesInEquityView for viewing. Both
 * carry the FileID and the report's Key. The title button opens a blank form for the same file.
 */
using ProtoBuf;
using System.Linq;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
	[ProtoContract]
	sealed class StatementOfChangesInEquityList : Table
	{
		internal override string GetTitle() => Strings.StatementOfChangesInEquity;

		protected override Column[] GetColumns()
		{
			return new Column[] { new("from") { Name = Strings.FromDate, Type = typeof(System.DateTime) }, new("to") { Name = Strings.ToDate, Type = typeof(System.DateTime) }, new("description") { Name = Strings.Description, Type = typeof(string) } };
		}

		protected override Table.TitleButton[] GetPrimaryButtons()
		{
			return new Table.TitleButton[] {new() {Name = Strings.NewReport, HttpHandler = new StatementOfChangesInEquityForm { FileID = FileID } } };
		}

		protected override System.Collections.Generic.IEnumerable<Row> GetRows()
		{
			// Sorting uses the earliest start across all periods, which the From column shows. An
			// empty Periods list throws here.
			return TwoAccountsWebdotNet.ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.StatementOfChangesInEquity>().OrderBy(x => x.Periods.Min(p => p.FromDate)).Select(x =>
			{
				var row = new Row();
				row.Edit = new StatementOfChangesInEquityForm { FileID = FileID, Key = x.Key };
				row.View = new StatementOfChangesInEquityView { FileID = FileID, Key = x.Key };
				// Cells follow the From, To, Description column order from GetColumns. The span
				// runs from the earliest period start to the latest period end, even when the
				// periods leave gaps.
				row.Cells = new Cell[] { new() { Value = x.Periods.Min(p => p.FromDate) }, new() { Value = x.Periods.Max(p => p.ToDate) }, new() { Value = x.Description } };
				return row;
			}).ToArray();
		}
	}
}
