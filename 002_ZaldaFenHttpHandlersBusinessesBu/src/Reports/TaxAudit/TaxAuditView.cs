/*
 * Builds the tax audit report for one period: every general ledger account that has at least one
 * line with a tax code, each shown as a group with one row per tax code plus a row for its lines
 * with none. The ledger is prepared first (cost of goods sold, then the cash-basis steps when
 * asked), cut to the period, and then grouped by account and by tax code. Each figure links to
 * TaxAuditTransactions with the account, dates, basis and tax code, so the drill-down can rebuild
 * the same lines.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxAudit
{
    /// <summary>
    /// Each account that lines bearing a tax code post to in the period, with what it holds per
    /// tax code and what it holds with none; each figure opens its lines (TaxAuditTransactions).
    /// </summary>
    [ProtoContract]
    sealed class TaxAuditView : Report2<TwoAccountsWebdotNet.Model.TaxAudit>
    {
        public override string Name => Strings.TaxAudit;

        public override BusinessTemplate ParentHandler => new TaxAuditList { FileID = FileID };

        public override BusinessTemplate EditHandler => new TaxAuditForm { FileID = FileID, Key = Key };

        public override ViewModel GetViewModel(TwoAccountsWebdotNet.Model.TaxAudit report)
        {
            var m = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.FromDate.ToLocalShortDisplayString(), report.ToDate.ToLocalShortDisplayString()) };
            // The basis subtitle is set only when the file holds any sales or purchase invoice;
            // otherwise Subtitle2 stays unset.
            if (ApplicationData.Get(FileID).OfType<SalesInvoice>().Any() || ApplicationData.Get(FileID).OfType<PurchaseInvoice>().Any())
                m.Subtitle2 = report.AccountingMethod == AccountingBasis.Cash ? Strings.CashBasis : Strings.AccrualBasis;
            m.Columns.Add(new Column { Name = Strings.Amount, NumberStyle = NumberStyle.DebitCredit });

            // The ledger the drill-down reads, so that its lines add up to each figure.
            var generalLedger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold();
            // Invoices are matched automatically before each conversion, in this order, with a
            // window that starts the day before FromDate and ends at ToDate.
            if (report.AccountingMethod == AccountingBasis.Cash)
                generalLedger = generalLedger
                    .AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate)
                    .AutomaticallyMatchPurchaseInvoices().ConvertPurchaseInvoicesToCashBasis2(report.FromDate.AddDays(-1), report.ToDate);
            // Both ends of the period are inclusive; the array lets the lines be grouped without
            // walking the ledger again.
            var lines = generalLedger.Where(x => x.Date >= report.FromDate && x.Date <= report.ToDate).ToArray();

            // An account is kept if any of its lines in the period has a tax code, and then all of
            // its lines are shown, including those with no code.
            foreach (var account in lines.GroupBy(x => x.GeneralLedgerAccount).Where(x => x.Any(y => y.TaxCode != null)).OrderBy(x => x.Key.GetCodeAndName()))
            {
                var group = new GroupRow { Name = account.Key.GetCodeAndName() };
                // OrderBy on Key == null puts false first, so named codes come first in name order
                // and the no-tax-code row comes last; codes B, null, A give A, B, then NoTaxCode.
                foreach (var taxCode in account.GroupBy(x => x.TaxCode).OrderBy(x => x.Key == null).ThenBy(x => x.Key?.GetName()))
                {
                    var row = new SimpleRow { Name = taxCode.Key?.GetName() ?? Strings.NoTaxCode };
                    // The sum of base amounts; a null tax code is passed on as null, which the
                    // drill-down gets for the NoTaxCode row.
                    row.Cells.Add(new Cell
                    {
                        Value = taxCode.Sum(x => x.BaseAmount),
                        HttpHandler = new TaxAuditTransactions { FileID = FileID, GeneralLedgerAccount = account.Key.Key, From = report.FromDate, To = report.ToDate, AccountingBasis = report.AccountingMethod, TaxCode = taxCode.Key?.Key },
                    });
                    group.Rows.Add(row);
                }
                m.Rows.Add(group);
            }
            return m;
        }
    }
}
