/*
 * Shows the accounts-payable ledger lines of one purchase invoice, titled with its name and the
 * balance-due label. GetTransactions looks up the invoice and its supplier and runs automatic
 * invoice matching scoped to that supplier. It keeps payable lines for this supplier and invoice,
 * then adds a new-payment title button whose payment form is seeded with the invoice key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    [ProtoContract]
    [Serializable]
    sealed class PurchaseInvoiceTransactions : TransactionViewer
    {
        /// <summary>
        /// Invoice key, protobuf field 1.
        /// </summary>
        [ProtoMember(1)]
        public Guid PurchaseInvoice;
        internal override string GetTitle()
        {
            return ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.PurchaseInvoice>(PurchaseInvoice)?.GetName() + " — " + Strings.BalanceDue;
        }
        protected override bool MultipleByOne()
        {
            return true;
        }
        protected override IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedgerTransaction> GetTransactions()
        {
            TwoAccountsWebdotNet.Model.PurchaseInvoice? purchaseInvoice = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.PurchaseInvoice>(PurchaseInvoice);
            // A missing invoice, or a missing supplier below, yields null rather than an empty
            // sequence.
            if (purchaseInvoice is null)
            {
                return null;
            }
            TwoAccountsWebdotNet.Model.Supplier? supplier = ApplicationData.Get(FileID).SingleOrDefault<TwoAccountsWebdotNet.Model.Supplier>(purchaseInvoice!.Supplier);
            if (supplier is null)
            {
                return null;
            }
            // ToArray runs the matching and filtering once, so the result is not re-queried when
            // enumerated.
            IEnumerable<TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedgerTransaction> result = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).AutomaticallyMatchPurchaseInvoices(new Guid[] { purchaseInvoice.Supplier!.Value }).Where(x => x.GeneralLedgerAccount!.IsAccountsPayable && x.Supplier?.Key == purchaseInvoice.Supplier!.Value && x.PurchaseInvoice?.Key == PurchaseInvoice).ToArray();
            result.Sum(x => x.AccountAmount);
            Buttons.Add(new TitleButton
            {
                Name = Strings.NewPayment,
                HttpHandler = new ZaldaFen.HttpHandlers.Businesses.Business.Payments.PaymentForm
                {
                    FileID = FileID,
                    Source = purchaseInvoice.Key,
                },
            });
            return result;
        }
    }
}
