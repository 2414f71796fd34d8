/*
 * Declares a protobuf-serializable form for inventory value summary reports, adding nothing to its
 * NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.InventoryValueSummary
{
	[ProtoContract()]
	sealed class InventoryValueSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.InventoryValueSummary>
	{
	}
}
