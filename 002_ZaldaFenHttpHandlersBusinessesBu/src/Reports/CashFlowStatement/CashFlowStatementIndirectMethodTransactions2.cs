/*
 * Lists the indirect-method cash flow transactions for one cash flow statement group within a date
 * range. It runs the same ledger adjustments as the account-based viewer and also revalues foreign
 * exchange accounts over From to To. It then selects by the account's statement group rather than
 * by a single account.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using ProtoBuf;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement;

[ProtoContract]
internal sealed class CashFlowStatementIndirectMethodTransactions2 : TransactionViewer
{
	[ProtoMember(1)] public DateTime From;

	[ProtoMember(2)] public DateTime To;

	[ProtoMember(3)] public Guid CashFlowStatementGroup;

	protected override bool ShowBaseAmount()
	{
		return true;
	}

	protected override bool MultipleByOne()
	{
		return true;
	}

	protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
	{
		// Foreign exchange revaluation receives From and To unchanged, unlike the direct-method
		// viewer's cash-basis step, which starts a day earlier.
		return new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains().RevaluateForeignExchangeAccounts(From, To)
			.Where(x => x.GeneralLedgerAccount.GetCashFlowStatementGroup() == CashFlowStatementGroup)
			.Where(x => x.IsCashFlowStatementIndirectMethodTransaction)
			.Where(x => x.Date >= From && x.Date <= To);
	}
}
