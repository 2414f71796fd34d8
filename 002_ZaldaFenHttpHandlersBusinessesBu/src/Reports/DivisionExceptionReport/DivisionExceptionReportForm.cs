/*
 * Declares the protobuf-serializable edit form for DivisionExceptionReport records; it adds no
 * members, so all behavior comes from NakedVueForm.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.DivisionExceptionReport
{
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Model;

    [global::ProtoBuf.ProtoContract]
    internal sealed class DivisionExceptionReportForm : NakedVueForm<TwoAccountsWebdotNet.Model.DivisionExceptionReport>
    {
    }
}
