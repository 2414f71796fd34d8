/*
 * Lists the stored inventory ABC analysis reports of one business file as a table of from date, to
 * date and description. A primary button opens an empty form with only FileID set. Each row opens
 * that record's form or view through its Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryABCAnalysis
{
	[ProtoContract]
	sealed class InventoryABCAnalysisList : Table
	{
		internal override string GetTitle() => Strings.InventoryABCAnalysis;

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
					HttpHandler = new InventoryABCAnalysisForm
					{
						FileID = FileID,
					},
				},
			];
		}

		protected override IEnumerable<Row> GetRows()
		{
			// Sorted newest first by FromDate, the reverse of the intangible asset summary list.
			// ToArray builds every row at once.
			return ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.InventoryABCAnalysis>().OrderByDescending(x => x.FromDate).Select(x => new Row
			{
				Edit = new InventoryABCAnalysisForm
				{
					FileID = FileID,
					Key = x.Key,
				},
				View = new InventoryABCAnalysisView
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
