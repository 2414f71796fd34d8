/*
 * Declares a protobuf-serializable form that adds nothing to the generic NakedVueForm base and
 * binds it to the CustomerStatementsTransactions model.
 */
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.CustomerStatementsTransactions
{
	[ProtoBuf.ProtoContractAttribute()]
	internal sealed class CustomerStatementsTransactionsForm : NakedVueForm<TwoAccountsWebdotNet.Model.CustomerStatementsTransactions>
	{
	}
}
