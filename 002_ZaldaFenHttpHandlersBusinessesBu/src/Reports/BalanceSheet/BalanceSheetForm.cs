/*
 * A protobuf-serializable edit form for a balance sheet report.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BalanceSheet
{
	[ProtoContract]
	[Title("BalanceSheet", "Edit")]
	sealed class BalanceSheetForm : NakedVueForm<TwoAccountsWebdotNet.Model.BalanceSheet>
	{
	}
}
