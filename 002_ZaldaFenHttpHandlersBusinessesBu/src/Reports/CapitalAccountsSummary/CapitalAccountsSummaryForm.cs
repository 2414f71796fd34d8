/*
 * Declares a protobuf-serializable form handler for CapitalAccountsSummary records that adds
 * nothing to NakedVueForm.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    [ProtoContract]
    internal sealed class CapitalAccountsSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.CapitalAccountsSummary>
    {
    }
}
