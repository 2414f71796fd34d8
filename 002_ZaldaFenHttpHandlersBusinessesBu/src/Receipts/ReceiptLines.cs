/*
 * Lists every entered line of every receipt as one row, each row a general ledger transaction,
 * with columns for date, reference, accounts, parties, item, quantity, prices, tax and amount.
 * InnerGet4 loads the file's receipts and narrows them to the current user's bank or cash accounts
 * when the user lacks full access. It expands them into ledger transactions, filters those, and
 * puts the resulting row array on the context. Each column method maps that row array to one value
 * per row, in the same order. GetEdit and GetView turn rows into forms or views of the receipt
 * behind each row.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System;
using System.Collections.Generic;
using System.Linq;
using GuidAttribute = ZaldaFen.HttpHandlers.Businesses.Business.NakedObjects.GuidAttribute;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Receipts {
    [ProtoContract]
    [Guid("5bb7e813-0706-401e-b4f4-d305cedc271d")]
    internal sealed class ReceiptLines : NakedObjectsWithCustomFields<GeneralLedgerTransaction> {
        internal override string GetTitle() {
            return $"{Strings.Receipt} - {Strings.Lines}";
        }

        protected override Type GetCustomFieldsType() {
            return typeof (Receipt.Line);
        }
        
        protected override void InnerGet4(NakedObjects.Context context) {
            Database database = ApplicationData.Get(FileID);
            Receipt[] allReceipts = database.OfType<Receipt>();
            UserPermissions p = GetCurrentUserPermissions(FileID);
            // Users with full access see every receipt. Others are limited to receipts received in
            // the bank or cash accounts their permissions list.
            if (!p.FullAccess) {
                //restrict to own bank/cash accounts
                List<Guid> accounts = p.GetBankCashAccounts().ToList();
                bool hasBankCashAccounts = true;
                // With no accounts assigned, the list is filled with every bank or cash account,
                // but the flag stays false, so the filter below is skipped and all receipts
                // remain.
                if(accounts.Count == 0) {
                    hasBankCashAccounts = false;
                    // default is all bank or cash accounts
                    BankOrCashAccount[] accs = ApplicationData.Get(FileID).OfType<BankOrCashAccount>();
                    foreach (BankOrCashAccount bca in accs)
                        accounts.Add(bca.Key);
                }
                
                if(hasBankCashAccounts){
                    // A receipt without ReceivedIn is dropped here. For example, accounts {A}
                    // keeps a receipt received in A and drops one received in B or in no account.
                    allReceipts = allReceipts.Where(x => x.ReceivedIn.HasValue && accounts.Contains(x.ReceivedIn.Value)).ToArray();
                }
            }
            // Each receipt expands into all of its ledger transactions, flattened into one
            // sequence before the row filter below.
            var transactions = allReceipts.SelectMany(x => x.GetGeneralLedgerTransactions(database));
            // Only entries backed by a transaction line are listed, and cost of goods sold entries
            // are left out, so each row maps to one line the user entered.
            // Tax lines carry their document line too (the Mushak forms group by it): they are no line of their own.
            var rows = transactions.Where(x => x.TransactionLine != null && !x.IsCostOfGoodsSold && !x.IsTaxTransaction).ToArray();
            // The filtered rows are stored in the context before the base implementation runs.
            context.Set<Array>(rows);
            base.InnerGet4(context);
        }

        public override BusinessTemplate[] GetEdit(GeneralLedgerTransaction[] rows) {
            string referrer = ToUrl();
            // One form is made per selected row, keyed by that row's receipt, so two rows of one
            // receipt yield two forms with the same key. The URL from ToUrl goes along as
            // Referrer.
            var results = rows.Select(x => new ReceiptForm { FileID = FileID, Key = x.Receipt.Key, Referrer = referrer }).ToArray();
            return results;
        }

        public override BusinessTemplate[] GetView(GeneralLedgerTransaction[] rows) {
            string referrer = ToUrl();
            // Like GetEdit, this builds one read-only view per row, each pointing at the row's
            // receipt.
            var results = rows.Select(x => new ReceiptView { FileID = FileID, Key = x.Receipt.Key, Referrer = referrer }).ToArray();
            return results;
        }

        [Default]
        [WhitespaceNoWrap]
        [WarnIfFutureDate]
        [MinWidth]
        [Center]
        [Guid("04f967fa-069f-4cab-8e15-77c7b7500552")]
        public DateTime[] GetDate(GeneralLedgerTransaction[] rows) {
            // Date, reference and description come from the parent receipt, so every row of one
            // receipt repeats them.
            return rows.Select(x => x.Receipt.Date).ToArray();
        }

        [PaddedSorting]
        [Guid("0f1d62d9-30be-454c-affa-e159db7693a8")]
        public string[] GetReference(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Receipt.Reference).ToArray();
        }

        [Default]
        [Guid("9efa7e97-c0d1-4856-8eef-f1a273af3118")]
        public string[] GetBankOrCashAccount(GeneralLedgerTransaction[] rows) {
            // The null-conditional gives a null cell for a row with no bank account. The customer,
            // supplier, item, project, division and tax code columns follow the same rule.
            return rows.Select(x => x.BankAccount?.Name).ToArray();
        }

        [Guid("fadb5159-c640-4f9c-b8c1-0f0f15a790d7")]
        public string[] GetCustomer(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Customer?.Name).ToArray();
        }

        [Guid("33d811d4-6339-4bc3-989d-9d5b0d07d02f")]
        public string[] GetSupplier(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Supplier?.Name).ToArray();
        }

        [Guid("b79fdd4a-fee0-4764-a9c5-c21d995b0652")]
        public string[] GetDescription(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Receipt.Description).ToArray();
        }

        [Guid("a66c86aa-9f83-4e85-baf9-93fcff46e4bc")]
        public string[] GetItem(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Item?.GetNameWithCode()).ToArray();
        }
        
        [Default]
        [Guid("51511ffd-309d-4e21-9b4e-521b8e9a5a89")]
        public string[] GetAccount(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Account).ToArray();
        }
        
        [Guid("5a1d835e-8401-462b-a2a5-56cb4dd32c73")]
        public string[] GetLineDescription(GeneralLedgerTransaction[] rows) {
            // TransactionLine is not null here, because InnerGet4 kept only rows that have one.
            return rows.Select(x => x.TransactionLine.GetLineDescription(x.Transaction)).ToArray();
        }

        [Guid("5ec50e64-159e-4c7f-ba82-44696f4d203b")]
        public decimal?[] GetQty(GeneralLedgerTransaction[] rows) {
            // The quantity's sign is flipped, so a ledger quantity of -2 shows as 2. Rows without
            // a quantity stay null.
            return rows.Select(x => x.Qty.HasValue ? x.Qty.Value * -1M : (decimal?)null).ToArray();
        }

        [Right]
        [Guid("3caca854-5edc-4d4c-88fb-93cb04a838f5")]
        public Tuple<decimal, Currency>[] GetUnitPrice(GeneralLedgerTransaction[] rows) {
            // The unit price comes from the transaction line for its transaction and is paired
            // with the transaction currency. A missing price gives a null cell rather than zero.
            return rows.Select(x => x.TransactionLine.GetUnitPrice(x.Transaction).HasValue ? new Tuple<decimal, Currency>(x.TransactionLine.GetUnitPrice(x.Transaction).Value, x.TransactionCurrency) : null).ToArray();
        }

        [Guid("0e96c26c-849b-4281-960c-33d2de58cc22")]
        public string[] GetProject(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Project?.Name).ToArray();
        }
        
        [Guid("662639b5-bacc-470c-a685-436215adf473")]
        public string[] GetDivision(GeneralLedgerTransaction[] rows) {
            return rows.Select(x => x.Division?.Name).ToArray();
        }

        [Guid("538b456f-e195-49e4-ac3b-40fdc5b8ff68")]
        public string[] GetTaxCode(GeneralLedgerTransaction[] rows) {
            Database db = ApplicationData.Get(FileID);
            
            return rows.Select(x => x.TaxCode?.Name).ToArray();
        }

        [Right]
        [Sum]
        [Guid("2608d424-37b9-439f-808d-932df03d2efe")]
        public Tuple<decimal, Currency>[] GetTaxAmount(GeneralLedgerTransaction[] rows) {
            Database db = ApplicationData.Get(FileID);
            
            // Tax is negated like the amount, so -15 in the ledger shows as 15 in the transaction
            // currency. A row without a tax amount gives null.
            return rows.Select(x => x.TaxAmount.HasValue ? new Tuple<decimal, Currency>(x.TaxAmount.Value * -1M, x.TransactionCurrency) : null).ToArray();
        }

        [Bold]
        [Default]
        [Right]
        [Sum]
        [Guid("edb85b7e-3e5d-44ad-b593-86742d7a35cb")]
        public Tuple<decimal, Currency>[] GetAmount(GeneralLedgerTransaction[] rows) {
            Database db = ApplicationData.Get(FileID);
            
            // Every row gets a value here, with no null cell. A ledger amount of -100 shows as 100
            // in the row's transaction currency.
            return rows.Select(x => new Tuple<decimal, Currency>(x.TransactionAmount * -1M, x.TransactionCurrency)).ToArray();
        }
    }
}
