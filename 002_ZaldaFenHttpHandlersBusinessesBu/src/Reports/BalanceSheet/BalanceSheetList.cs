/*
 * Lists a file's saved balance sheet reports as a table. Each row links to the report's edit form
 * and its view. A "new report" button opens a blank form for the same file. The accounting-method
 * column is filled only when the file holds invoices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet;
using Globalization = TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
	[ProtoContract]
	sealed class BalanceSheetList : Table
	{
		internal override string GetTitle()
		{
			return Strings.BalanceSheet;
		}
		protected override Table.Column[] GetColumns()
		{
			var result = new Table.Column[]
			{
				new Column("date") { Name = Strings.Date, Type = typeof(DateTime) },
				new Column("accountingMethod") { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true },
				new Column("description") { Name = Strings.Description, Type = typeof(string) },
			};

			return result;
		}
		protected override Table.TitleButton[] GetPrimaryButtons()
		{
			return [new TitleButton { Name = Strings.NewReport, HttpHandler = new BalanceSheetForm { FileID = FileID } }];
		}
		protected override IEnumerable<Table.Row> GetRows()
		{
			// Cash versus accrual only matters once invoices exist. If the file has no sales or
			// purchase invoice, every row's accounting-method cell is left null.
			bool accountingMethod = ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any();

			// Rows are sorted by the date of the first period. A report whose Periods array is
			// empty would throw on Periods[0].
			var result = ApplicationData.Get(FileID).OfType<Model.BalanceSheet>().OrderBy(x => x.Periods[0].Date).Select(x => new Table.Row
			{
				Edit = new BalanceSheetForm { FileID = FileID, Key = x.Key },
				View = new BalanceSheetView { FileID = FileID, Key = x.Key },
				Cells = new Table.Cell[]
				{
					new Table.Cell { Value = x.Periods[0].Date },
					new Table.Cell { Value = accountingMethod ? (x.AccountingMethod == Model.Enums.AccountingBasis.Accrual ? Globalization.Strings.AccrualBasis : Globalization.Strings.CashBasis) : null },
					new Table.Cell { Value = x.Description },
				}
			}).ToArray();

			return result;
		}
	}
}
