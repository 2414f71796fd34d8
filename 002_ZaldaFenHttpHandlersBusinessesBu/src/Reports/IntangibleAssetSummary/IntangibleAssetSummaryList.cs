/*
 * Lists the stored intangible asset summary reports of one business file as a table with from
 * date, to date and description columns. The primary button opens a blank form that carries only
 * FileID, so saving it creates a new report. Each row links to an edit form and a view, both keyed
 * by the record's Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.IntangibleAssetSummary
{
	[ProtoContract]
	sealed class IntangibleAssetSummaryList : Table
	{
		internal override string GetTitle() => Strings.IntangibleAssetSummary;

		protected override Column[] GetColumns()
		{
			return
			[
				new Column("from") { Name = Strings.FromDate, Type = typeof(DateTime) },
				new Column("to") { Name = Strings.ToDate, Type = typeof(DateTime) },
				new Column("description") { Name = Strings.Description, Type = typeof(string) },
			];
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return [
				new TitleButton()
				{
					Name = Strings.NewReport,
					HttpHandler = new IntangibleAssetSummaryForm
					{
						FileID = FileID,
					},
				},
			];
		}

		protected override IEnumerable<Row> GetRows()
		{
			// Rows are sorted oldest first by FromDate and built all at once by ToArray. A row's
			// Edit and View handlers share the record's Key, so both open the same report.
			return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.IntangibleAssetSummary>().OrderBy(x => x.FromDate).Select(x => new Row
			{
				Edit = new IntangibleAssetSummaryForm
				{
					FileID = FileID,
					Key = x.Key,
				},
				View = new IntangibleAssetSummaryView
				{
					FileID = FileID,
					Key = x.Key,
				},
				Cells =
				[
					new Cell { Value = x.FromDate },
					new Cell { Value = x.ToDate },
					new Cell { Value = x.Description },
				]
			}).ToArray();
		}
	}
}
