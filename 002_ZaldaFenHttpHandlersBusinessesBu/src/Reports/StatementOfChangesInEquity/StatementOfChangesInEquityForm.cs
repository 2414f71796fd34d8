/*
 * Empty protobuf-contract form for a statement of changes in equity; every behavior comes from its
 * base class.
 */
using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
	[ProtoContract]
	sealed class StatementOfChangesInEquityForm : NakedVueForm<TwoAccountsWebdotNet.Model.StatementOfChangesInEquity>
	{
    }
}
