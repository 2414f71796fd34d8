/*
 * Supplies the edit form for a consolidated balance sheet report, with all of its behaviour
 * inherited from NakedVueForm.
 */
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ConsolidateBalanceSheet
{
	[ProtoBuf.ProtoContract()]
	[Title( "ConsolidateBalanceSheet", "Edit" )]
	sealed class ConsolidateBalanceSheetForm : NakedVueForm<TwoAccountsWebdotNet.Model.ConsolidateBalanceSheet>
	{
	}
}
