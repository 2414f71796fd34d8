/*
 * Displays general ledger transactions for a consolidated balance sheet, with every member
 * inherited from BaseGeneralLedgerAccountView closed over this type.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ConsolidateBalanceSheet
{

	[ProtoBuf.ProtoContract()]
	sealed class ConsolidateBalanceSheetTransactions : ZaldaFen.HttpHandlers.Businesses.Business.Summary.BaseGeneralLedgerAccountView<ConsolidateBalanceSheetTransactions>
	{
	}
}
