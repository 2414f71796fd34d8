/*
 * Form for creating and editing a PayslipSummary, with all of its behaviour taken from the
 * NakedVueForm base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoContract]
    internal sealed class PayslipSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.PayslipSummary>
    {
    }
}
