/*
 * Lists the ledger entries of the withholding-tax-payable balance-sheet account for one supplier.
 * The title names that supplier, and a primary button opens a payment form for it with the
 * withholding-tax flag set. The serialized Supplier key drives the title, the button and the
 * filter alike.
 */
using System;
using System.Linq;
using System.Collections.Generic;

using ProtoBuf;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.HttpHandlers.Businesses.Business.Payments;
using Globalization = TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Suppliers
{
    [ProtoContract]
    internal sealed class WithholdingTaxPayable : TransactionViewer
    {
        [ProtoMember(1)]
        public Guid Supplier;

        internal override string GetTitle()
        {
            // If the file data or the supplier is not found, the null-conditional chain leaves the
            // name empty, so the title starts with the dash.
            return $"{ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Supplier>(Supplier)?.NameWithCode} — {Globalization.Strings.WithholdingTaxPayable}";
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return 
            [
	            new TitleButton
	            {
		            // The payment form is preset with this supplier as its source and flagged as a
		            // withholding-tax payment.
		            Name = Globalization.Strings.NewPayment,
		            HttpHandler = new PaymentForm
		            {
			            FileID = FileID,
			            Source = Supplier,
			            WithholdingTaxPayable = true,
		            },
	            },
            ];
        }

        protected override bool MultipleByOne() { return true; }

        protected override IEnumerable<GeneralLedgerTransaction> GetTransactions()
        {
            // The account is found by its model type's key, so entries match only that one
            // built-in account.
            var withholdingTaxPayableKey = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(TwoAccountsWebdotNet.Model.BalanceSheetWithholdingTaxPayableAccount));

			// Entries in this account with no supplier are skipped.
			return from x in new GeneralLedger(FileID) where x.GeneralLedgerAccount.Key.Equals(withholdingTaxPayableKey) && x.Supplier != null && x.Supplier.Key.Equals(Supplier) select x;
        }
    }
}
