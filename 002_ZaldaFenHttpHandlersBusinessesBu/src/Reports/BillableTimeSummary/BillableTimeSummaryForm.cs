/*
 * Declares a protobuf-serializable form handler for BillableTimeSummary records that adds no
 * members to its NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Globalization.CodeGenerator;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.BillableTimeSummary
{
    [ProtoContract]
    internal sealed class BillableTimeSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.BillableTimeSummary>
    {
    }
}
