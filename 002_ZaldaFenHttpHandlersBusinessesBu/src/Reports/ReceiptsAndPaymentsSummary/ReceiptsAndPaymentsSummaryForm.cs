/*
 * Protobuf-serializable form for a receipts and payments summary, adding nothing to its
 * NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.ReceiptsAndPaymentsSummary;

[ProtoContract]
sealed class ReceiptsAndPaymentsSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.ReceiptsAndPaymentsSummary>
{
}
