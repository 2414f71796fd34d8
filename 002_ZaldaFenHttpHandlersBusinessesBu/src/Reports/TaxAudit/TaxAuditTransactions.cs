/*
 * Returns the general ledger lines behind one tax audit figure: one account, an inclusive From to
 * To range, and either one tax code or lines with no tax code.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using ProtoBuf;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model.Enums;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit
{
    [ProtoContract]
    sealed class TaxAuditTransactions : TransactionViewer
    {
		[ProtoMember(1)]
		public Guid GeneralLedgerAccount;

		[ProtoMember(2)]
		public DateTime From;

		[ProtoMember(3)]
		public DateTime To;

		[ProtoMember(4)]
		public AccountingBasis AccountingBasis;

		[ProtoMember(5)]
		public Guid? TaxCode;

		protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
		{
			GeneralLedger generalLedger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold();
			// On cash basis, invoices are matched to receipts and payments and then converted to
			// cash basis. The window opens the day before From, so a From on the 1st starts
			// conversion on the last day of the month before.
			if (AccountingBasis == TwoAccountsWebdotNet.Model.Enums.AccountingBasis.Cash)
			{
				generalLedger = generalLedger
					.AutomaticallyMatchSalesInvoices()
					.ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To)
					.AutomaticallyMatchPurchaseInvoices()
					.ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To);
			}

			var t = generalLedger
				.Where(x => x.GeneralLedgerAccount.Key == GeneralLedgerAccount && x.Date >= From && x.Date <= To);

			if (TaxCode != null)
			{
				return t.Where(x => x.TaxCode?.Key == TaxCode);
			}

			// With no TaxCode set, only lines that have no tax code are returned, not every line
			// for the account.
			return t.Where(x => x.TaxCode == null);
		}
	}
}
