/*
 * Lists the ledger transactions for one account within a date range that have no division and a
 * non-zero base amount. The report view opens it from each amount cell.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport
{
	[ProtoContract]
	sealed class DivisionExceptionReportTransactions : TransactionViewer
	{
		[ProtoMember(1)]
		public Guid GeneralLedgerAccount;

		[ProtoMember(2)]
		public DateTime From;

		[ProtoMember(3)]
		public DateTime To;

		protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
		{
			// Both date bounds are inclusive. Dropping zero amounts matches the filter the view
			// uses to build the balance it links from.
			return
				from x in new GeneralLedger(FileID)
				let genTrans = (GeneralLedgerTransaction) x
				where
					genTrans.BaseAmount != 0 &&
					genTrans.GeneralLedgerAccount.Key == GeneralLedgerAccount &&
					genTrans.Division == null &&
					genTrans.Date >= From &&
					genTrans.Date <= To
				select genTrans;
		}
	}
}
