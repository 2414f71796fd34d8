/*
 * Edit form for inventory ABC analysis report records, serialized with protobuf-net.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryABCAnalysis
{
	[ProtoContract]
	sealed class InventoryABCAnalysisForm : NakedVueForm<TwoAccountsWebdotNet.Model.InventoryABCAnalysis>
	{
	}
}
