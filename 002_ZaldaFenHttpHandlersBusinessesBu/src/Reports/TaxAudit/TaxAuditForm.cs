/*
 * Declares a protobuf-serializable form for tax audit records; it adds nothing to its generic
 * base.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit
{
    [ProtoContract]
    sealed class TaxAuditForm : NakedVueForm<TwoAccountsWebdotNet.Model.TaxAudit>
	{
    }
}
