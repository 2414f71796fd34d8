/*
 * Declares the protobuf-serializable edit form for EmployeeSummary records, inheriting all
 * behavior from NakedVueForm.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.EmployeeSummary
{
    using TwoAccountsWebdotNet;
    using TwoAccountsWebdotNet.Model;

    [global::ProtoBuf.ProtoContract]
    internal sealed class EmployeeSummaryForm : NakedVueForm<TwoAccountsWebdotNet.Model.EmployeeSummary>
    {
    }
}
