/*
 * Declares an empty, protobuf-serializable form handler for payslip summary records, built
 * entirely on its generic base.
 */
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.PayslipSummary
{
    [ProtoBuf.ProtoContract]
    internal sealed class PayslipSummaryForm : NakedVueForm<LanlaToWebdotNet.Model.PayslipSummary>
    {
    }
}
