/*
 * Lists the general ledger entries behind one figure of a statement of changes in equity. It keeps
 * entries for a single account, dated within From..To inclusive, whose shown description equals
 * Description. Inventory cost of goods sold is always calculated first. On cash basis, sales and
 * purchase invoices are matched and converted to cash basis before filtering.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
	[ProtoContract]
	sealed class StatementOfChangesInEquityTransactions : TransactionViewer
	{
		[ProtoMember(1)]
		public System.DateTime From;
		[ProtoMember(2)]
		public System.DateTime To;
		[ProtoMember(3)]
		public System.Guid Account;
		[ProtoMember(4)]
		public string Description;
		[ProtoMember(5)]
		public TwoAccountsWebdotNet.Model.Enums.AccountingBasis AccountingBasis;
		
		protected override bool MultipleByOne() => true;

		protected override System.Collections.Generic.IEnumerable<GeneralLedgerTransaction> GetTransactions()
		{
			GeneralLedger ledger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold();
			if (AccountingBasis == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Cash)
			{
				ledger =
					ledger
					.AutomaticallyMatchSalesInvoices()
					.ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To)
					.AutomaticallyMatchPurchaseInvoices()
					.ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To)
					;
			}
			return ledger
				.Where(x => x.GeneralLedgerAccount.Key == Account)
				.Where(x => x.Date >= From && x.Date <= To)
				.Where(x => (x.TransactionLine?.GetDescriptionOrNull(x.Transaction) ?? x.Transaction.GetDescriptionOrNull() ?? x.Transaction.GetName()) == Description)
				;
		}
	}
}
