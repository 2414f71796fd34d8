/*
 * Protobuf-serializable form for fixed asset summaries; every behaviour comes from NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.FixedAssetSummary;

[ProtoContract]
sealed class FixedAssetSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.FixedAssetSummary>
{
}
