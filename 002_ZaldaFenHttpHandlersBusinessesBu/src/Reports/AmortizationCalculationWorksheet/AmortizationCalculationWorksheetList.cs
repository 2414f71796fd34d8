/*
 * Lists the AmortizationCalculationWorksheet records stored under FileID as a three-column table
 * of from date, to date and description. The primary button opens a new-record form, and each row
 * links to an edit form and a view that share the record's Key.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
			
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.AmortizationCalculationWorksheet
{
	[ProtoContract]
	internal sealed class AmortizationCalculationWorksheetList : Table
	{
		internal override string GetTitle()
		{
			return Strings.AmortizationCalculationWorksheet;
		}

		protected override Column[] GetColumns()
		{
			return new Column[]
			{
				new Column("from")
				{
					Name = Strings.FromDate,
					Type = typeof(DateTime)
				},
				new Column("to")
				{
					Name = Strings.ToDate,
					Type = typeof(DateTime)
				},
				new Column("description")
				{
					Name = Strings.Description,
					Type = typeof(string)
				}
			};
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
			{
				new TitleButton()
				{
					// The form gets no Key, so it opens blank for a new worksheet rather than an
					// existing one.
					Name = Strings.NewReport,
					HttpHandler = new AmortizationCalculationWorksheetForm() { FileID = FileID }
				}
			};
		}

		protected override IEnumerable<Row> GetRows()
		{
			// Rows are sorted by FromDate, earliest first, and each row's cells follow the same
			// order as the columns from GetColumns.
			return ApplicationData.Get(FileID)
				.OfType<TwoAccountsWebdotNet.Model.AmortizationCalculationWorksheet>()
				.OrderBy(x => x.FromDate)
				.Select(x => new Row()
				{
					Edit = new AmortizationCalculationWorksheetForm() { FileID = FileID, Key = x.Key },
					View = new AmortizationCalculationWorksheetView() { FileID = FileID,Key = x.Key },
					Cells = new Cell[]
					{
						new Cell() { Value = x.FromDate },
						new Cell() { Value = x.ToDate },
						new Cell() { Value = x.Description }
					}
				})
				.ToArray();
		}
	}
}
