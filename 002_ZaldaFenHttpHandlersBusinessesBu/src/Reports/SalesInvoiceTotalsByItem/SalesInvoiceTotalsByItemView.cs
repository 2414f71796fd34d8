/*
 * Builds the per-item sales totals report, with one column per configured period and one row per
 * item sold on sales invoices or credit notes. Each cell links to a transaction viewer for that
 * item and period, and rows are ranked by the first column.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByItem;

[ProtoContract]
sealed class SalesInvoiceTotalsByItemView : Report2<TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByItem>
{
	public override string Name { get { return Strings.SalesInvoiceTotalsByItem; } }
	public override BusinessTemplate ParentHandler { get { return new SalesInvoiceTotalsByItemList() { FileID = FileID }; } }
	public override BusinessTemplate EditHandler { get { return new SalesInvoiceTotalsByItemForm() { FileID = FileID, Key = Key }; } }

	public override Report2.ViewModel GetViewModel(TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByItem report)
	{
		var vm = new ViewModel();

		var min = report.Periods.Min(p => p.FromDate);
		var max = report.Periods.Max(p => p.ToDate);

		vm.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, min.ToLocalShortDisplayString(), max.ToLocalShortDisplayString());

		for (var i = 0; i < report.Periods.Length; i++)
		{
			// A period's ColumnName replaces its end date as the header unless it is blank or
			// whitespace; only the first column is bold.
			var name = report.Periods[i].ToDate.ToLocalShortDisplayString();

			if (!string.IsNullOrWhiteSpace(report.Periods[i].ColumnName))
			{
				name = report.Periods[i].ColumnName;
			}

			vm.Columns.Add(new Report2.Column() { Name = name, NumberStyle = NumberStyle.CurrencyParentheses, IsBold = i == 0 });
		}

		// Entries are grouped by item across all dates, and each period's date filter is applied
		// per cell below.
		foreach (var g in new GeneralLedger(FileID).Where(x => (x.Transaction is SalesInvoice || x.Transaction is CreditNote) && (x.InventoryItem != null || x.NonInventoryItem != null || x.InventoryKit != null)).GroupBy(x => x.Item))
		{
			var row = new Report2.SimpleRow() { Name = g.Key.GetNameWithCode(), ExcludeIfZero = true };

			for (var i = 0; i < report.Periods.Length; i++)
			{
				// The sum is negated, so entries of -100 and -50 show as 150 and a further +30
				// entry would lower it to 120; both period bounds are inclusive.
				var total = g.Where(x => x.Date >= report.Periods[i].FromDate && x.Date <= report.Periods[i].ToDate).Sum(x => x.AccountAmount) * -1m;

				row.Cells.Add(new Report2.Cell() { Value = total, HttpHandler = new SalesInvoiceTotalsByItemTransactions() { FileID = FileID, Item = g.Key.Key, From = report.Periods[i].FromDate, To = report.Periods[i].ToDate } });
			}

			vm.Rows.Add(row);
		}

		// Rows are sorted by the first period's total, largest first, before the total row is
		// appended so that it stays last.
		vm.Rows = vm.Rows.OfType<Report2.SimpleRow>().OrderByDescending(x => x.Cells[0].Value).ToList<BaseRow>();
		vm.Rows.Add(new Report2.TotalRow());

		return vm;
	}
}
