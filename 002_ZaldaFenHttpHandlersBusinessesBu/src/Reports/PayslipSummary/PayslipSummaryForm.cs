/*
 * Form for creating and editing a PayslipSummary, with all of its behaviour taken from the
 * NakedVueForm base.
 */
using ProtoBuf;
using LanlaToWebdotNet;
using Strings = LanlaToWebdotNet.Globalization.Strings;
using LanlaToWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoContract]
    internal sealed class PayslipSummaryForm : NakedVueForm<LanlaToWebdotNet.Model.PayslipSummary>
    {
    }
}
