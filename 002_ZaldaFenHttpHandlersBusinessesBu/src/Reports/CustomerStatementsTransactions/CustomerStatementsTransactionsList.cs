/*
 * Builds the customer statements list, with one row per customer whose receivable ledger entries
 * show activity in the chosen period. The period and theme are read from the single
 * CustomerStatementsTransactions settings object, which the Set period button edits. Each row
 * carries a CustomerStatementsTransactionsView loaded with the same from, to and theme values.
 * That view renders the full statement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions
{
	[ProtoBuf.ProtoContract()]
	sealed class CustomerStatementsTransactionsList : Table
	{
		internal override string GetTitle()
		{
			return TwoAccountsWebdotNet.Globalization.Strings.CustomerStatementsTransactions;
		}

		protected override Column[] GetColumns()
		{
			return new Column[] {
				new Column( "from" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.FromDate, Type = typeof(DateTime) },
				new Column( "to" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.ToDate, Type = typeof(DateTime) },
				new Column( "code" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.Code, IsOptional = true, Type = typeof(int) },
				new Column( "customer" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.Customer, Type = typeof(string) },
				new Column( "transactions" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.Transactions, Type = typeof(int) },
				new Column( "balance" ) { Name = TwoAccountsWebdotNet.Globalization.Strings.Balance, Type = typeof(decimal), IsBold = true }
			};
		}

		/// <summary>
		/// The form's Key is the guid tied to the settings type, so it edits the one settings
		/// object that GetRows reads.
		/// </summary>
		protected override TitleButton[] GetPrimaryButtons()
		{
			return new TitleButton[]
				{
					new TitleButton
						{
							Name = TwoAccountsWebdotNet.Globalization.Strings.SetPeriod,
							HttpHandler = new CustomerStatementsTransactionsForm()
								{
									FileID = FileID,
									Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType( typeof(TwoAccountsWebdotNet.Model.CustomerStatementsTransactions) )
								}
						}
				};
		}

		protected override IEnumerable<Row> GetRows()
		{
			// The three reads each call Single, so exactly one settings object must exist for the
			// file.
			DateTime from = TwoAccountsWebdotNet.ApplicationData.Get( FileID ).Single<TwoAccountsWebdotNet.Model.CustomerStatementsTransactions>().FromDate;
			DateTime to = TwoAccountsWebdotNet.ApplicationData.Get( FileID ).Single<TwoAccountsWebdotNet.Model.CustomerStatementsTransactions>().GetToDate();
			Guid? theme = TwoAccountsWebdotNet.ApplicationData.Get( FileID ).Single<TwoAccountsWebdotNet.Model.CustomerStatementsTransactions>().Theme;

			// Entries are cut off only at the upper bound, so earlier entries stay in each group.
			// The group is dropped only if it has no entry on or after from. For example, entries
			// of +100 on 5 Jan and -40 on 10 Mar, with a period of 1–31 Mar, give a transaction
			// count of 1 and a balance of 60.
			return ( from x in ( new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger( FileID ) )
					.Where( x => x.Date <= to && x.GeneralLedgerAccount.IsAccountsReceivable && x.Customer != null )
					.GroupBy( x => x.Customer )
					.Where( x => x.Any( y => y.Date >= @from ) )
					.OrderBy( x => x.Key.NameWithCode )
					 select new Row
					 {
						 // The view receives the list's own period and theme, so the statement it
						 // renders matches the row's figures.
						 View = new CustomerStatementsTransactionsView()
						 {

							 FileID = FileID,
							 Key = x.Key.Key,
							 From = @from,
							 To = to,
							 Theme = theme
						 },
						 Cells = new Cell[] {
							new Cell()
							{
								 // From, to and theme are the same on every row; only customer,
								 // count and balance vary.
								 Value =  @from
							},
							new Cell()
							{
								 Value = to
							},
							new Cell()
							{
								 Value = x.Key.Code
							},
							new Cell()
							{
								 Value = x.Key.Name
							},
							new Cell()
							{
								 Value = x.Count( y => y.Date >= @from )
							},
							new Cell()
							{
								 Value =  new CurrencyAmount( x.Sum( y => y.AccountAmount ), x.First().AccountCurrency )
							}
						}
					 } ).ToArray();
		}
	}
}
