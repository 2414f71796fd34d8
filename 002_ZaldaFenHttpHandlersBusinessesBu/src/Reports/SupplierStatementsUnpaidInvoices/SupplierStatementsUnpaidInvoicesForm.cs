/*
 * Declares a ProtoBuf-serializable form for supplier unpaid-invoice statements; its body is empty,
 * so all of its behaviour is inherited from NakedVueForm specialised to that model type.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;
using ZaldaFen.Extensions;

#pragma warning disable CS8618

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.SupplierStatementsUnpaidInvoices
{
    [ProtoBuf.ProtoContract]
    internal sealed class SupplierStatementsUnpaidInvoicesForm : NakedVueForm<TwoAccountsWebdotNet.Model.SupplierStatementsUnpaidInvoices>
    {
    }
}
