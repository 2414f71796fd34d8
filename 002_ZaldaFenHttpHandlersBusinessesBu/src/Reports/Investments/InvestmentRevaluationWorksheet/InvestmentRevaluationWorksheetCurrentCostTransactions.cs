/*
 * Supplies the general ledger entries that make up one investment's current cost on the
 * revaluation worksheet, as of the serialized Date.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.InvestmentRevaluationWorksheet
{
	[ProtoContract()]
	sealed class InvestmentRevaluationWorksheetCurrentCostTransactions : TransactionViewer
	{
		[ProtoMember(1)]
		public DateTime Date;
		[ProtoMember(2)]
		public Guid Investment;

		protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
		{
			var profitAndLossRealizedInvestmentGains = ApplicationData.Get(FileID).Single<ProfitAndLossStatementCapitalGainsOnInvestments>();
			// Keeps entries on investment control accounts for the chosen investment, dated on or
			// before Date. A revaluation is kept only when its first contra entry posts to the
			// capital gains on investments account, so other revaluations drop out.
			return new GeneralLedger(FileID)

			.Where(x => x.GeneralLedgerAccount.IsControlAccountForInvestments)
			.Where(x => x.Investment.Key == Investment)

			.Where(x => !(x.Transaction is InvestmentRevaluation) || (x.Transaction is InvestmentRevaluation && x.ContraTransactions[0].GeneralLedgerAccount.Key == profitAndLossRealizedInvestmentGains.Key))

			.Where(x => x.Date <= Date);
		}
	}
}
