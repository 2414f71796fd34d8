using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    static class GeneralLedgerTransactionIsSale
    {
        extension(GeneralLedgerTransaction line)
        {
            /// <summary>Whether the line comes of a sale: a sales invoice, a credit note or a receipt (tax collected, or given back).</summary>
            public bool IsSale => line.Transaction is SalesInvoice or CreditNote or Receipt;
        }
    }
}
