/*
 * Declares a protobuf-serializable form over the SalesInvoiceTotalsByItem model that adds nothing
 * to its generic base class.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SalesInvoiceTotalsByItem
{
    [ProtoContract]
    internal sealed class SalesInvoiceTotalsByItemForm : NakedVueForm<TwoAccountsWebdotNet.Model.SalesInvoiceTotalsByItem>
    {
    }
}
