/*
 * Lists the general ledger transactions that make up one cash flow statement group under the
 * direct method. GetTransactions matches sales and purchase invoices automatically and converts
 * them to cash basis. It then keeps only transactions that fall in the group, carry the
 * direct-method flag, are dated within From to To inclusive and have a nonzero base amount.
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
internal sealed class CashFlowStatementDirectMethodTransactions2 : TransactionViewer
{
	[ProtoMember(1)] public DateTime From;

	[ProtoMember(2)] public DateTime To;

	/// <summary>
	/// Compared against each transaction account's GetCashFlowStatementGroup() result, not against
	/// an account key.
	/// </summary>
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
		// Cash-basis conversion starts one day before From (e.g. From 1 March passes 28 February),
		// but the later date test drops anything dated before From.
		return new GeneralLedger(FileID).AutomaticallyMatchSalesInvoices(null).AutomaticallyMatchPurchaseInvoices(null).ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To).ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To).Where(x => x.GeneralLedgerAccount.GetCashFlowStatementGroup() == CashFlowStatementGroup)
			.Where(x => x.IsCashFlowStatementDirectMethodTransaction)
			.Where(x => x.Date >= From && x.Date <= To)
			.Where(x => x.BaseAmount != 0);
	}
}
