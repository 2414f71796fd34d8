/*
 * Builds the table of saved depreciation calculation worksheets for one file: a title, three
 * columns, a button for a new report and one row per worksheet. Each row links to the form for
 * editing and to the view, both given the file and the worksheet's key.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DepreciationCalculationWorksheet
{
	[ProtoContract]
	sealed class DepreciationCalculationWorksheetList : Table
	{
		internal override string GetTitle() => Strings.DepreciationCalculationWorksheet;

		protected override Column[] GetColumns() => new[]
		{
			new Column("from") { Name = Strings.FromDate, Type = typeof(System.DateTime) },
			new Column("to") { Name = Strings.ToDate, Type = typeof(System.DateTime) },
			new Column("description") { Name = Strings.Description, Type = typeof(string) },
		};

		/// <summary>
		/// Only FileID is set here, unlike the row edit handlers, which also carry the worksheet
		/// Key.
		/// </summary>
		protected override TitleButton[] GetPrimaryButtons() => new[] { new TitleButton { Name = Strings.NewReport, HttpHandler = new DepreciationCalculationWorksheetForm { FileID = FileID } } };

		/// <summary>
		/// Worksheets are sorted by FromDate ascending. The cells follow the same order as the
		/// columns from GetColumns. ToArray builds all rows when this runs.
		/// </summary>
		protected override IEnumerable<Row> GetRows() =>
			ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.DepreciationCalculationWorksheet>()
				.OrderBy(x => x.FromDate)
				.Select(x => new Row()
				{
					Edit = new DepreciationCalculationWorksheetForm { FileID = FileID, Key = x.Key },
					View = new DepreciationCalculationWorksheetView { FileID = FileID, Key = x.Key },
					Cells = new[]
					{
						new Cell { Value = x.FromDate },
						new Cell { Value = x.ToDate },
						new Cell { Value = x.Description },
					}
				})
				.ToArray();
	}
}
