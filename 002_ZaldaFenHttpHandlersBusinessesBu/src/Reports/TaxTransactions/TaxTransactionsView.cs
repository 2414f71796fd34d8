/*
 * Builds the tax transactions report: the ledger, optionally converted to cash basis, is cut to
 * lines with a tax code and a transaction in the period. These are grouped by tax code and then by
 * document, and each document row shows the sum of its non-tax lines and of its tax lines. Both
 * cells open the document itself, and a total row closes the report.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxTransactions
{
    /// <summary>
    /// The documents of the period that carry tax, by tax code: each with its amount net of tax and
    /// its tax (debit positive, as posted), both linking to the document.
    /// </summary>
    [ProtoContract]
    sealed class TaxTransactionsView : Report2<TwoAccountsWebdotNet.Model.TaxTransactions>
    {
        public override string Name => Strings.TaxTransactions;

        public override BusinessTemplate ParentHandler => new TaxTransactionsList { FileID = FileID };

        public override BusinessTemplate EditHandler => new TaxTransactionsForm { FileID = FileID, Key = Key };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.TaxTransactions report)
        {
            var m = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };
            // The basis is named only when there are invoices, as in the tax reconciliation.
            if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
                m.Subtitle2 = report.AccountingMethod == AccountingBasis.Cash ? Strings.CashBasis : Strings.AccrualBasis;
            // Both columns use the debit/credit style, so amounts are shown as posted; a sale with
            // 100 of income and 10 of tax, both credits, shows as 100 and 10 credit.
            m.Columns.Add(new Column { Name = Strings.NetAmount, NumberStyle = NumberStyle.DebitCredit });
            m.Columns.Add(new Column { Name = Strings.TaxAmount, NumberStyle = NumberStyle.DebitCredit });

            // The same cut-offs as the tax audit's drill-down, so that both agree on cash basis.
            var generalLedger = new GeneralLedger(FileID);
            if (report.AccountingMethod == AccountingBasis.Cash)
                generalLedger = generalLedger
                    .AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate)
                    .AutomaticallyMatchPurchaseInvoices().ConvertPurchaseInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate);
            // Lines without a transaction are dropped because documents are grouped by
            // transaction; the array is scanned again for each tax code.
            var lines = generalLedger.Where(x => x.TaxCode != null && x.Transaction != null && x.Date >= report.FromDate && x.Date <= report.ToDate).ToArray();

            // Only tax codes with at least one tax line in the period get a group, so a code that
            // appears only on net lines is left out.
            foreach (var taxCode in lines.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode).Distinct().OrderBy(x => x.GetName()))
            {
                var group = new GroupRow { Name = taxCode.GetName() };
                // Within a code, a document is listed only if it has a tax line of that code; a
                // document using two codes appears once under each, with only that code's lines.
                // Documents are ordered by their earliest line date.
                foreach (var document in lines.Where(x => x.TaxCode == taxCode).GroupBy(x => x.Transaction).Where(x => x.Any(y => y.IsTaxTransaction)).OrderBy(x => x.Min(y => y.Date)))
                {
                    // One handler is built per document and shared by both cells.
                    var view = TransactionViewer.GetViewHandler(FileID, document.Key);
                    // The row name starts with the document's earliest line date in this group.
                    var row = new SimpleRow { Name = document.Min(x => x.Date).ToLocalShortDisplayString() + " " + document.Key.GetNameAndDescription() };
                    row.Cells.Add(new Cell { Value = document.Where(x => !x.IsTaxTransaction).Sum(x => x.BaseAmount), HttpHandler = view });
                    row.Cells.Add(new Cell { Value = document.Where(x => x.IsTaxTransaction).Sum(x => x.BaseAmount), HttpHandler = view });
                    group.Rows.Add(row);
                }
                m.Rows.Add(group);
            }
            // The total row is added after all groups.
            m.Rows.Add(new TotalRow());
            return m;
        }
    }
}
