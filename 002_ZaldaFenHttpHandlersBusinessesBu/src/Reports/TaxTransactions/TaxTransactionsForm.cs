/*
 * An empty protobuf-contract form over the TaxTransactions model, used by the list below to create
 * and edit reports.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxTransactions
{
    [ProtoBuf.ProtoContractAttribute]
    internal sealed class TaxTransactionsForm : NakedVueForm<TwoAccountsWebdotNet.Model.TaxTransactions>
    {
    }
}
