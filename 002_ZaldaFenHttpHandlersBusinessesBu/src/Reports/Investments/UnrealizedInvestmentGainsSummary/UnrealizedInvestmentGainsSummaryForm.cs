/*
 * Declares the protobuf-serializable edit form for the unrealized investment gains summary report.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.Investments.UnrealizedInvestmentGainsSummary
{
    [ProtoContract]
    internal sealed class UnrealizedInvestmentGainsSummaryForm : NakedVueForm<Model.UnrealizedInvestmentGainsSummary>
    {
    }
}
