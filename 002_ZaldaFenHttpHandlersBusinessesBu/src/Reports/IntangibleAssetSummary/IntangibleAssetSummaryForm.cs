/*
 * Edit form for inventory ABC analysis records? No: edit form for intangible asset summary report
 * records, serialized with protobuf-net.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.IntangibleAssetSummary
{
	[ProtoContract]
	sealed class IntangibleAssetSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.IntangibleAssetSummary>
	{
	}
}
