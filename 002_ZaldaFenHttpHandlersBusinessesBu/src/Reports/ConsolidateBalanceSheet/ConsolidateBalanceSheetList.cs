/*
 * Lists the consolidated balance sheet reports stored for one file as table rows. Each row links
 * to the edit form and to the report view. The primary button opens a blank form for a new report.
 */
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ConsolidateBalanceSheet
{
	[ProtoBuf.ProtoContract()]
	sealed class ConsolidateBalanceSheetList : Table
	{
		internal override string GetTitle()
		{
			return Strings.ConsolidateBalanceSheet;
		}

		protected override Column[] GetColumns()
		{
			return new Column[] {
				new Column( "title" ) { Name = Strings.Title, Type = typeof(string) },
				new Column( "date" ) { Name = Strings.Date, Type = typeof(System.DateTime) },
				new Column( "accountingMethod" ) { Name = Strings.AccountingMethod, Type = typeof(string), IsOptional = true},
				new Column( "description" ) { Name = Strings.Description, Type = typeof(string) }
			};
		}

		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
				{
					new TitleButton
						{
							Name = Strings.NewReport,
							HttpHandler = new ConsolidateBalanceSheetForm() { FileID = FileID }
						}
				};
		}

		/// <summary>
		/// The accounting method cell is filled only when the file holds at least one sales or
		/// purchase invoice; otherwise every row leaves it null.
		/// </summary>
		protected override IEnumerable<Row> GetRows()
		{
			bool accountingMethod = ApplicationData.Get( FileID ).OfType<SalesInvoice>().Any() || ApplicationData.Get( FileID ).OfType<PurchaseInvoice>().Any();

			// Sorting and the date cell both read Periods[0], so each stored report is expected to
			// have at least one period.
			return ( from x in ApplicationData.Get( FileID ).OfType<TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet>().OrderBy( x => x.Periods[ 0 ].Date )
					 select new Row
					 {
						 // Edit and view handlers share the row's FileID and the report's Key, so
						 // both act on the same stored object.
						 Edit = new ConsolidateBalanceSheetForm() { FileID = FileID, Key = x.Key },
						 View = new ConsolidateBalanceSheetView() { FileID = FileID, Key = x.Key },
						 Cells = new Cell[] {
							new Cell()
							{
								 Value =  x.Title
							},
							new Cell()
							{
								 Value =  x.Periods[ 0 ].Date
							},
							new Cell()
							{
								 Value =  accountingMethod ? ( x.AccountingMethod == AccountingBasis.AccrualBasis ? Strings.AccrualBasis : Strings.CashBasis ) : null
							},
							 new Cell()
							{
								 Value = x.Description
							}
						}
					 } ).ToArray();
		}
	}
}
