/*
 * Lists the indirect-method cash flow transactions posted to a single account within a date range.
 * GetTransactions runs inventory cost of goods sold, fixed and intangible asset disposals and
 * realized investment gains on the ledger. It then filters the result by account key, the
 * indirect-method flag and an inclusive date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HttpFramework;
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CashFlowStatement;

[ProtoContract]
internal sealed class CashFlowStatementIndirectMethodTransactions : TransactionViewer
{
	[ProtoMember(1)] public DateTime From;

	[ProtoMember(2)] public DateTime To;

	/// <summary>
	/// Matched against GeneralLedgerAccount.Key, so only one account's transactions are returned.
	/// </summary>
	[ProtoMember(3)] public Guid Account;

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
		// The filters run after the adjustment steps, so their output faces the same tests; there
		// is no base-amount test, so zero-amount rows pass.
		return new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().DisposeFixedAssets().DisposeIntangibleAssets().CalculateRealizedInvestmentGains()
			.Where(x => x.GeneralLedgerAccount.Key == Account)
			.Where(x => x.IsCashFlowStatementIndirectMethodTransaction)
			.Where(x => x.Date >= From && x.Date <= To);
	}
}
