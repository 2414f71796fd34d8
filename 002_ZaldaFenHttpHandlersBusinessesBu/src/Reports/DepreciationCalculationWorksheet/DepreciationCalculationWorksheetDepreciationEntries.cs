/*
 * Lists general ledger transactions posted to accumulated-depreciation control accounts for one
 * fixed asset within a date range. The three serialized fields carry the filter, so the viewer can
 * be rebuilt from its protobuf state before GetTransactions scans the ledger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DepreciationCalculationWorksheet
{
	[ProtoContract]
	sealed class DepreciationCalculationWorksheetDepreciationEntries : TransactionViewer
	{
		[ProtoMember(1)]
		public DateTime FromDate;

		[ProtoMember(2)]
		public DateTime ToDate;

		[ProtoMember(3)]
		public Guid FixedAsset;

		protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
		{
			// Both date bounds are inclusive, so a transaction dated on FromDate or ToDate is
			// kept.
			return
				from x in new GeneralLedger(FileID) let genTrans = (GeneralLedgerTransaction) x
				where
					genTrans.GeneralLedgerAccount.IsControlAccountForFixedAssetsAccumulatedDepreciation &&
					genTrans.FixedAsset.Key == FixedAsset &&
					genTrans.Date >= FromDate &&
					genTrans.Date <= ToDate
				select genTrans;
		}
	}
}
