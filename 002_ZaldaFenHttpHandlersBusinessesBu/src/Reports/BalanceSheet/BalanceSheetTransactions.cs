/*
 * A protobuf-serializable general-ledger account view for balance sheet drill-downs, with no
 * members of its own.
 */
using ProtoBuf;
using ZaldaFen.HttpHandlers.Businesses.Business.Summary;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
	[ProtoContract]
	sealed class BalanceSheetTransactions : BaseGeneralLedgerAccountView<BalanceSheetTransactions>
	{
	}
}
