/*
 * Lists the lines behind one figure of the tax reconciliation. It rebuilds the ledger the way the
 * view does, then keeps one account's lines in the period whose kind matches a set flag. The flags
 * are combined with OR, so setting several gives the union of those kinds, and setting none gives
 * no lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    /// <summary>
    /// The lines behind one figure of the tax reconciliation: one tax account's lines of the period
    /// (both ends inclusive) of the one kind the flag names, picked as the view picks them.
    /// </summary>
    [ProtoContract]
    sealed class TaxReconciliationTransactions : TransactionViewer
    {
        /// <summary>
        /// The ProtoMember numbers identify each field in the serialized handler; renumbering them
        /// would make values serialized before read into the wrong fields.
        /// </summary>
        [ProtoMember(1)] public Guid GeneralLedgerAccount;
        [ProtoMember(2)] public DateTime From;
        [ProtoMember(3)] public DateTime To;
        [ProtoMember(4)] public AccountingBasis AccountingBasis;
        [ProtoMember(5)] public bool Payments;
        [ProtoMember(6)] public bool Receipts;
        [ProtoMember(7)] public bool Adjustments;
        [ProtoMember(8)] public bool TaxCollected;
        [ProtoMember(9)] public bool TaxPaid;

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // Cost of goods sold is calculated before any cash-basis step, and the window starts
            // the day before From, matching the reconciliation so its lines add up to the figure.
            var generalLedger = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold();
            if (AccountingBasis == AccountingBasis.Cash)
                generalLedger = generalLedger
                    .AutomaticallyMatchSalesInvoices().ConvertSalesInvoicesToCashBasis2(From.AddDays(-1), To)
                    .AutomaticallyMatchPurchaseInvoices().ConvertPurchaseInvoicesToCashBasis2(From.AddDays(-1), To);
            // Non-tax lines are split three ways: a payment, a receipt, or neither (an
            // adjustment); tax lines are split by IsSale. For example, Payments and TaxPaid both
            // set give the account's non-tax payment lines plus its purchase tax lines.
            return generalLedger.Where(x => x.GeneralLedgerAccount.Key == GeneralLedgerAccount && x.Date >= From && x.Date <= To && (
                Payments && !x.IsTaxTransaction && x.Payment != null ||
                Receipts && !x.IsTaxTransaction && x.Receipt != null ||
                Adjustments && !x.IsTaxTransaction && x.Receipt == null && x.Payment == null ||
                TaxCollected && x.IsTaxTransaction && x.IsSale ||
                TaxPaid && x.IsTaxTransaction && !x.IsSale));
        }
    }
}
