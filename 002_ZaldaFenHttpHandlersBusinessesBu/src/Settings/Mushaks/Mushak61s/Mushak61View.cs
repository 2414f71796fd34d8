/*
 * Builds a stock register for one item over the Mushak61 record's date range and writes it as an
 * HTML table inside a fixed template. InnerGet3 reads general-ledger rows for the chosen item and
 * groups them by transaction. Each qualifying transaction line becomes a tuple of display strings
 * in transactionList. The tuples go into a ClosedXML worksheet whose formulas carry each row's
 * opening quantity and value over from the previous row's closing columns, and a totals row is
 * added. The workbook is saved to a temporary file, reformatted, and reloaded so its formatted
 * strings can become HTML rows; it is then deleted before the template is filled and written with
 * a print script.
 */
using ClosedXML.Excel;
using HttpFramework.Html;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TwoAccountsWeb;
using TwoAccountsWeb.Http;
using TwoAccountsWeb.Http.Handlers;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s
{
    /// <summary>
    /// Serialized with protobuf-net as a view over one Mushak61 record. GetTitle supplies the
    /// heading, GetEditHandler the edit form and InnerGet3 the report body.
    /// </summary>
    [ProtoContract]
    sealed class Mushak61View : NakedView<Mushak61>
    {
        /// <summary>
        /// Returns the record's start date as a short display string, or null when no Mushak61 with
        /// this Key exists in the file.
        /// </summary>
        internal override string GetTitle()
        {
            Mushak61 o = ApplicationData.Get(FileID).SingleOrDefault<Mushak61>((Guid?)Key);
            if (o == null)
                return null;

            return o.FromDate.ToLocalShortDisplayString();
        }

        /// <summary>
        /// Editing opens a Mushak61Form bound to the same file and record key, so the view and the
        /// form always address the same record.
        /// </summary>
        protected override Forms.Form GetEditHandler() => new Mushak61Form { FileID = FileID, Key = (Guid?)Key };

        /// <summary>
        /// Writes nothing unless the record exists and names an item. All rows come from ledger
        /// data between FromDate and ToDate, both inclusive. Every figure shown on the page is read
        /// back from the worksheet, so the shared number pattern and the formula results apply in
        /// one place.
        /// </summary>
        protected override void InnerGet3(Mushak61 o, string name)
        {
            // Divisor that turns the item's custom-field value into a share of the line value. A
            // field value of 20 on a line worth 1000 gives 1000 * 20 / 100 = 200.
            int oxo = 100;

            // With no item selected there is nothing to filter the ledger by, so the method writes
            // nothing.
            if (o == null || !o.Item.HasValue)
                return;

            BusinessDetails businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();

            string businesName = businessDetails.Name;

            // The business name falls back to the file identifier when blank, so the heading slot
            // of the template is never empty.
            if (string.IsNullOrWhiteSpace(businesName))
                businesName = FileID;

            // BIN takes the value of the business custom field stored under this fixed key. It
            // stays empty when the field is absent or the business has no custom fields.
            string BIN = "";
            if (businessDetails.CustomFields != null)
            {
                foreach (KeyValuePair<Guid, string> kvp in businessDetails.CustomFields)
                {
                    if (kvp.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        BIN = kvp.Value.ToString();
                    }
                }
            }

            string BusinessAddress = businessDetails.Address;

            // Blank addresses become an empty string so the template always gets a real string in
            // the address slot.
            if (string.IsNullOrWhiteSpace(BusinessAddress))
                BusinessAddress = "";

            // Selects ledger rows of the five handled transaction types that carry an inventory
            // item, non-inventory item or kit, match the report item by key text and fall inside
            // the inclusive date range. Ordering by date, with positive amounts first on the same
            // date, happens before GroupBy, which keeps groups in the order their first row
            // appears, so each transaction is listed once in date order. The query is deferred, so
            // each Any or foreach below runs it again.
            var transactions = new
                TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).
                    Where(x =>
                    (x.Transaction is JournalEntry || x.Transaction is ProductionOrder || x.Transaction is TwoAccountsWebdotNet.Model.Payment || x.Transaction is TwoAccountsWebdotNet.Model.PurchaseInvoice || x.Transaction is TwoAccountsWebdotNet.Model.ExpenseClaim) &&
                    (x.InventoryItem != null || x.NonInventoryItem != null || x.InventoryKit != null)
                    && x.Item.Key.ToString() == o.Item.Value.ToString() && x.Date >= o.FromDate && x.Date <= o.ToDate && x.Transaction.IsGeneralLedgerTransaction())
                    .OrderBy(x => x.Date).ThenByDescending(x => x.AccountAmount > 0)
                    .GroupBy(x => x.Transaction)
                    .Select(x => new { Transaction = x.Key, TransactionType = x.Key.GetType().Name })
                    .Select(x => x);

            // When no matching transaction exists, nothing is written, not even the template.
            if (transactions == null || !transactions.Any())
                return;

            Database applicationData = ApplicationData.Get(FileID);
            // The base currency supplies the rounding used for every computed amount and the
            // decimal digits of the number pattern.
            BaseCurrency baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

            Mushak63[] mushak63s = ApplicationData.Get(FileID).OfType<Mushak63>().ToArray();

            // format becomes an Excel number pattern derived from the stored number setting. When
            // no setting is stored it stays empty and cells keep their default format.
            DateAndNumberFormat dateAndNumberFormat = applicationData.Single<DateAndNumberFormat>();
            string format = "";

            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                // The stored setting is a base64 protobuf blob of NumberFormatParts, from which
                // the group separator and group sizes are read.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    DateAndNumberFormat.NumberFormatParts numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);

                    // Decimal digits come from the base currency, while the decimal separator is
                    // fixed to a point. The leading-dot repairs further down look for that point.
                    NumberFormatInfo nfi = new()
                    {
                        NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces),
                        NumberDecimalSeparator = ".",
                        NumberGroupSeparator = numberFormatParts.GroupSeparator,
                        NumberGroupSizes = numberFormatParts.GroupSizes,
                    };

                    // Formats a nine-digit sample with these settings and masks its non-zero
                    // digits, so the grouping layout becomes a pattern. With comma grouping in
                    // threes and two decimals, 123,456,789.00 becomes ###,###,###.00. The decimal
                    // zeros stay as 0 placeholders, so decimals always show, but a zero integer
                    // part prints nothing before the point, for example .50.
                    format = Regex.Replace(123456789.ToString("N", nfi), "[1-9]", "#");
                }
            }

            // Stock Item Name String
            string stockItemName = "";

            // The item key is tried against each item type in turn, and the first type with a
            // record supplies NameWithCode. The freight-in record is looked up only when the key
            // equals this fixed key; otherwise it stays null. If no type matches, stockItemName is
            // null and that template slot shows nothing.
            InventoryItem inventoryItem = applicationData.SingleOrDefault<InventoryItem>(o.Item.Value);
            NonInventoryItem nonInventoryItem = applicationData.SingleOrDefault<NonInventoryItem>(o.Item.Value);
            InventoryKit inventoryKit = applicationData.SingleOrDefault<InventoryKit>(o.Item.Value);
            FreightInItem freightInItem = o.Item.Value == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? applicationData.Single<FreightInItem>() : null;
            stockItemName = inventoryItem?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? freightInItem?.GetNameWithCode();
            // Stock Item Name String

            string serialNumber = "";
            // These variables are shared by every row builder below instead of being declared per
            // row, so each builder must assign every field it adds. reference is the exception: it
            // is set once per transaction by the type blocks.
            string lastTransactionDate = "";
            decimal? poQty = new decimal?();
            decimal? poValue = new decimal?();
            string reference = "";
            string date = "";
            string source = "", address = "", vatRefFlag = "";
            string description = "";
            decimal? quantity = new decimal?();
            decimal? totalValue = new decimal?();
            decimal? amount = new decimal?();
            decimal? vatSaleAmount = new decimal?();
            decimal? cumulativeStockBalance = new decimal?();
            decimal? cumulativeStockValue = new decimal?();
            decimal? vatPurchaseAmount = new decimal?();
            string mushakReference = "";
            decimal? closingQuantity = new decimal?();
            decimal? closingValue = new decimal?();
            string key = "";

            // Collects one HTML table row string per worksheet row. They are joined later into the
            // template's row slot.
            List<string> tableString = new List<string>();

            // The sheet is built in memory and reaches disk only when it is saved to the temporary
            // path below.
            XLWorkbook mushak61s = new XLWorkbook();
            IXLWorksheet mushak61sWorksheet = mushak61s.Worksheets.Add("TwoAccountsWeb");
            // Each tuple is one register row with every field already turned into text. Its fields
            // fill columns 2 to 14, then 17, 18 and 21. Columns 15, 16, 19 and 20 are formulas
            // only and are not stored here.
            List<(string lastTransactionDate, string poQty, string poValue, string reference,
                        string date, string source, string address,
                        string vatRefFlag, string description,
                        string quantity, string totalValue, string amount, string vatSaleAmount, string vatPurchaseAmount,
                        string mushakReference, string key)> transactionList = new List<(string lastTransactionDate, string poQty, string poValue, string reference,
                        string date, string source, string address,
                        string vatRefFlag, string description,
                        string quantity, string totalValue, string amount, string vatSaleAmount, string vatPurchaseAmount,
                        string mushakReference, string key)>();

            // Each pass handles one transaction. It first sets reference and AmountsIncludeTax
            // from the concrete type, then the single builder matching that type adds zero or more
            // rows.
            foreach (var transaction in transactions)
            {
                var tx = transaction;

                // validGeneralLedgerTransaction keeps only rows tied to a transaction line and is
                // not filtered by item, so the payment builder below groups every line of the
                // transaction.
                GeneralLedgerTransaction[] generalLedgerTransactions = tx.Transaction.GetGeneralLedgerTransactions(applicationData);
                GeneralLedgerTransaction[] validGeneralLedgerTransaction
                    = generalLedgerTransactions.Where(x => x.TransactionLine != null).ToArray();

                // Defaults to false, and each type block below overrides it. Journal entries and
                // production orders are always treated as tax-inclusive.
                bool AmountsIncludeTax = false;

                // Each type block sets reference to the document reference and its date joined by
                // an em dash. A blank reference still yields the dash followed by the date.
                if (tx.Transaction is Receipt receipt)
                {
                    AmountsIncludeTax = !receipt.AmountsAreTaxExclusive;
                    string receiptReference = receipt.Reference;
                    if (string.IsNullOrWhiteSpace(receiptReference))
                        receiptReference = "";

                    string receiptDate = receipt.Date.ToLocalShortDisplayString();

                    reference = $"{receiptReference} — {receiptDate}";
                }
                if (tx.Transaction is TwoAccountsWebdotNet.Model.Payment payment)
                {
                    // Payments store the opposite flag, so it is negated here to mean that amounts
                    // include tax.
                    AmountsIncludeTax = !payment.AmountsAreTaxExclusive;
                    string paymentReference = payment.Reference;
                    if (string.IsNullOrWhiteSpace(paymentReference))
                        paymentReference = "";

                    string paymentDate = payment.Date.ToLocalShortDisplayString();

                    reference = $"{paymentReference} — {paymentDate}";
                }
                if (tx.Transaction is PurchaseQuote purchaseQuote)
                {
                    AmountsIncludeTax = purchaseQuote.AmountsIncludeTax;
                    string purchaseQuoteReference = purchaseQuote.Reference;
                    if (string.IsNullOrWhiteSpace(purchaseQuoteReference))
                        purchaseQuoteReference = "";

                    string purchaseQuoteDate = purchaseQuote.Date.ToLocalShortDisplayString();

                    reference = $"{purchaseQuoteReference} — {purchaseQuoteDate}";
                }
                if (tx.Transaction is PurchaseOrder purchaseOrder)
                {
                    AmountsIncludeTax = purchaseOrder.AmountsIncludeTax;
                    string purchaseOrderReference = purchaseOrder.Reference;
                    if (string.IsNullOrWhiteSpace(purchaseOrderReference))
                        purchaseOrderReference = "";

                    string purchaseOrderDate = purchaseOrder.Date.ToLocalShortDisplayString();

                    reference = $"{purchaseOrderReference} — {purchaseOrderDate}";
                }
                if (tx.Transaction is TwoAccountsWebdotNet.Model.PurchaseInvoice purchaseInvoice)
                {
                    // Invoice-style documents use IssueDate for the reference, while payments,
                    // orders, claims and journal entries use Date.
                    AmountsIncludeTax = purchaseInvoice.AmountsIncludeTax;
                    string purchaseInvoiceReference = purchaseInvoice.Reference;
                    if (string.IsNullOrWhiteSpace(purchaseInvoiceReference))
                        purchaseInvoiceReference = "";

                    string purchaseInvoiceDate = purchaseInvoice.IssueDate.ToLocalShortDisplayString();

                    reference = $"{purchaseInvoiceReference} — {purchaseInvoiceDate}";
                }
                if (tx.Transaction is DebitNote debitNote)
                {
                    AmountsIncludeTax = debitNote.AmountsIncludeTax;
                    string debitNoteReference = debitNote.Reference;
                    if (string.IsNullOrWhiteSpace(debitNoteReference))
                        debitNoteReference = "";

                    string debitNoteDate = debitNote.IssueDate.ToLocalShortDisplayString();

                    reference = $"{debitNoteReference} — {debitNoteDate}";
                }
                if (tx.Transaction is SalesQuote salesQuote)
                {
                    AmountsIncludeTax = salesQuote.AmountsIncludeTax;
                    string salesQuoteReference = salesQuote.Reference;
                    if (string.IsNullOrWhiteSpace(salesQuoteReference))
                        salesQuoteReference = "";

                    string salesQuoteDate = salesQuote.IssueDate.ToLocalShortDisplayString();

                    reference = $"{salesQuoteReference} — {salesQuoteDate}";
                }
                if (tx.Transaction is SalesOrder salesOrder)
                {
                    AmountsIncludeTax = salesOrder.AmountsIncludeTax;
                    string salesOrderReference = salesOrder.Reference;
                    if (string.IsNullOrWhiteSpace(salesOrderReference))
                        salesOrderReference = "";

                    string salesOrderDate = salesOrder.Date.ToLocalShortDisplayString();

                    reference = $"{salesOrderReference} — {salesOrderDate}";
                }
                if (tx.Transaction is SalesInvoice salesInvoice)
                {
                    AmountsIncludeTax = salesInvoice.AmountsIncludeTax;
                    string salesInvoiceReference = salesInvoice.Reference;
                    if (string.IsNullOrWhiteSpace(salesInvoiceReference))
                        salesInvoiceReference = "";

                    string salesInvoiceDate = salesInvoice.IssueDate.ToLocalShortDisplayString();

                    reference = $"{salesInvoiceReference} — {salesInvoiceDate}";
                }
                if (tx.Transaction is CreditNote creditNote)
                {
                    AmountsIncludeTax = creditNote.AmountsIncludeTax;
                    string creditNoteReference = creditNote.Reference;
                    if (string.IsNullOrWhiteSpace(creditNoteReference))
                        creditNoteReference = "";

                    string creditNoteDate = creditNote.IssueDate.ToLocalShortDisplayString();

                    reference = $"{creditNoteReference} — {creditNoteDate}";
                }
                if (tx.Transaction is TwoAccountsWebdotNet.Model.ExpenseClaim expenseClaim)
                {
                    AmountsIncludeTax = expenseClaim.AmountsIncludeTax;
                    string expenseClaimReference = expenseClaim.Reference;
                    if (string.IsNullOrWhiteSpace(expenseClaimReference))
                        expenseClaimReference = "";

                    string expenseClaimIDate = expenseClaim.Date.ToLocalShortDisplayString();

                    reference = $"{expenseClaimReference} — {expenseClaimIDate}";
                }
                if (tx.Transaction is JournalEntry journalEntry)
                {
                    AmountsIncludeTax = true;
                    string journalEntryReference = journalEntry.Reference;
                    if (string.IsNullOrWhiteSpace(journalEntryReference))
                        journalEntryReference = "";

                    string journalEntryIDate = journalEntry.Date.ToLocalShortDisplayString();

                    reference = $"{journalEntryReference} — {journalEntryIDate}";
                }
                if (tx.Transaction is ProductionOrder productionOrder)
                {
                    AmountsIncludeTax = true;
                    string productionOrderReference = productionOrder.Reference;
                    if (string.IsNullOrWhiteSpace(productionOrderReference))
                        productionOrderReference = "";

                    string productionOrderDate = productionOrder.Date.ToLocalShortDisplayString();

                    reference = $"{productionOrderReference} — {productionOrderDate}";
                }

                // Journal entries add rows only when three conditions hold: the amounts of their
                // line rows sum to exactly zero, the entry is marked as a purchase for tax
                // purposes, and a tax row supplies a rate.
                if (tx.Transaction is JournalEntry)
                {
                    if (tx.Transaction.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount) == decimal.Zero)
                    {
                        JournalEntry journalEntryInt = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(tx.Transaction.Key);
                        GeneralLedgerTransaction[] generalLedgerTransactions2 = tx.Transaction.GetGeneralLedgerTransactions(applicationData);
                        // Only debit rows with a line are kept, so a journal contributes the debit
                        // side of its lines for the report item.
                        GeneralLedgerTransaction[] generalLedgerTransaction = generalLedgerTransactions2.Where(x => x.TransactionLine != null && x.Debit.HasValue).ToArray();

                        // Converts the first tax row's rate to text. When there is no tax row or
                        // no tax code, the nullable rate is null, its text is empty, and the check
                        // below skips the whole entry. A zero rate gives the text 0 and passes.
                        string taxRate = generalLedgerTransactions2.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                        if (journalEntryInt.ForTaxPurposesThisIs == TaxTransactionType.Purchase && !string.IsNullOrWhiteSpace(taxRate))
                        {
                            // Adds one register row per transaction line of the report item. The
                            // four item lookups repeat for every line and return the same records
                            // each time.
                            foreach (var item in generalLedgerTransaction.Where(x => x.Item.Key.ToString() == o.Item.Value.ToString()).GroupBy(x => x.TransactionLine))
                            {
                                InventoryItem inventoryItem2 = applicationData.SingleOrDefault<InventoryItem>(o.Item.Value);
                                NonInventoryItem nonInventoryItem2 = applicationData.SingleOrDefault<NonInventoryItem>(o.Item.Value);
                                InventoryKit inventoryKit2 = applicationData.SingleOrDefault<InventoryKit>(o.Item.Value);
                                FreightInItem freightInItem2 = o.Item.Value == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? applicationData.Single<FreightInItem>() : null;

                                // Both date columns take the latest ledger date among the line's
                                // rows.
                                lastTransactionDate = item.Max(x => x.Date).ToLocalShortDisplayString();

                                poQty = new decimal?(decimal.Zero);
                                poValue = new decimal?(decimal.Zero);

                                if (string.IsNullOrWhiteSpace(reference))
                                    reference = "";

                                date = item.Max(x => x.Date).ToLocalShortDisplayString();
                                // Source is the first row's contact, else the supplier's code and
                                // name, else empty. Address is the first row's supplier address.
                                // vatRefFlag is the supplier custom field under this fixed key,
                                // taken from the first row that has it.
                                source = item.Select(x => x.Contact ?? x.Supplier?.GetCodeAndName() ?? "").FirstOrDefault();
                                address = item.Select(x => x.Supplier?.Address).FirstOrDefault();

                                vatRefFlag = item.Where(x => x.Supplier?.CustomFields != null && x.Supplier.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")))
                                    .Select(x => x.Supplier.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                                // Null or whitespace-only text fields become empty strings before
                                // they go into the tuple.
                                if (string.IsNullOrWhiteSpace(source))
                                    source = "";

                                if (string.IsNullOrWhiteSpace(address))
                                    address = "";

                                if (string.IsNullOrWhiteSpace(vatRefFlag))
                                    vatRefFlag = "";

                                // Every pass assigns the same value, taken from the line and the
                                // transaction, so the result equals a single call.
                                foreach (GeneralLedgerTransaction glTransaction in item)
                                {
                                    description = item.Key.GetDescriptionOrNull(tx.Transaction);
                                }

                                // Quantity is the line's quantity for this transaction, or zero
                                // when the line has none. It is stored with plain ToString rather
                                // than ToNumberString.
                                if (item.Key.GetQty(tx.Transaction).HasValue)
                                    quantity = item.Key.GetQty(tx.Transaction);

                                if (!item.Key.GetQty(tx.Transaction).HasValue)
                                    quantity = decimal.Zero;

                                // The line value sums the transaction amounts of non-tax rows and
                                // of tax rows without a tax component. Tax rows that name a
                                // component go into vatSaleAmount instead.
                                totalValue = new decimal?(item.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))
                                    .Sum(x => x.TransactionAmount));

                                amount = new decimal?(decimal.Zero);

                                // Working values for one line: the item's field text, the latest
                                // tax rate seen among the line's rows, and the VAT computed on
                                // amount. All start empty or zero, so items without the field add
                                // nothing.
                                string itemTaxCode = "";
                                decimal getTaxCodeRate = decimal.Zero;
                                decimal totalVatPurchaseAmount = decimal.Zero;

                                // Inventory items read the field value under this key, and
                                // non-inventory items use a different key below. Kits and
                                // freight-in items read no field, so their amount and computed VAT
                                // stay zero.
                                if (inventoryItem2 != null)
                                {
                                    if (inventoryItem2.CustomFields != null)
                                    {
                                        foreach (KeyValuePair<Guid, string> kvp in inventoryItem2.CustomFields)
                                        {
                                            if (kvp.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                            {
                                                itemTaxCode = kvp.Value.ToString();
                                                // A value that does not parse as a double becomes 0,
                                                // so text in the field gives amount zero. A missing
                                                // field leaves the text empty and skips the
                                                // calculation.
                                                bool isNumber = Double.TryParse(itemTaxCode, out _);

                                                if (!isNumber)
                                                    itemTaxCode = "0";
                                            }
                                        }
                                    }

                                    if (string.IsNullOrWhiteSpace(itemTaxCode))
                                        itemTaxCode = "";

                                    if (!string.IsNullOrWhiteSpace(itemTaxCode))
                                    {
                                        decimal itemTaxCodeValue = decimal.Parse(itemTaxCode);

                                        foreach (GeneralLedgerTransaction glTransaction in item)
                                        {
                                            // The rate is refreshed whenever a row carries a tax
                                            // code and otherwise keeps the last rate found. Rows
                                            // without a code therefore reuse the rate of an
                                            // earlier row in the same line.
                                            if (glTransaction.TaxCode != null)
                                            {
                                                TaxCode taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(glTransaction.TaxCode.Key);
                                                getTaxCodeRate = taxCode.Rate;
                                            }

                                            // Both branches apply the same formula, so the
                                            // tax-inclusive flag does not change the figures here.
                                            // amount is recomputed from the line total on every
                                            // row, so only the rate can differ between passes.
                                            if (!AmountsIncludeTax)
                                            {
                                                // Worked example: totalValue 1000 and field value 20
                                                // give amount 1000 * 20 / 100 = 200. With a 15
                                                // percent rate, the computed VAT is 200 * 15 / 100 =
                                                // 30, rounded by the base currency.
                                                decimal? mixedQty = totalValue * itemTaxCodeValue;
                                                amount = (mixedQty / oxo);

                                                // Converts amount to text and back to get a
                                                // non-nullable decimal for the VAT product.
                                                decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                                // With a zero rate, totalVatPurchaseAmount keeps its
                                                // last value, which is zero unless an earlier row of
                                                // the line had a rate.
                                                if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                                {
                                                    totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                                }
                                            }

                                            if (AmountsIncludeTax)
                                            {
                                                decimal? mixedQty = totalValue * itemTaxCodeValue;
                                                amount = (mixedQty / oxo);
                                                decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                                if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                                {
                                                    totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Non-inventory items follow the same steps, reading their own
                                // field key.
                                if (nonInventoryItem2 != null)
                                {
                                    if (nonInventoryItem2.CustomFields != null)
                                    {
                                        foreach (KeyValuePair<Guid, string> kvp in nonInventoryItem2.CustomFields)
                                        {
                                            if (kvp.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                            {
                                                itemTaxCode = kvp.Value.ToString();
                                                bool isNumber = Double.TryParse(itemTaxCode, out _);

                                                if (!isNumber)
                                                    itemTaxCode = "0";
                                            }
                                        }
                                    }

                                    if (string.IsNullOrWhiteSpace(itemTaxCode))
                                        itemTaxCode = "";

                                    if (!string.IsNullOrWhiteSpace(itemTaxCode))
                                    {
                                        decimal itemTaxCodeValue = decimal.Parse(itemTaxCode);

                                        foreach (GeneralLedgerTransaction glTransaction in item)
                                        {
                                            if (glTransaction.TaxCode != null)
                                            {
                                                TaxCode taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(glTransaction.TaxCode.Key);
                                                getTaxCodeRate = taxCode.Rate;
                                            }

                                            if (!AmountsIncludeTax)
                                            {
                                                decimal? mixedQty = totalValue * itemTaxCodeValue;
                                                amount = (mixedQty / oxo);

                                                decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                                if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                                {
                                                    totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                                }
                                            }

                                            if (AmountsIncludeTax)
                                            {
                                                decimal? mixedQty = totalValue * itemTaxCodeValue;
                                                amount = (mixedQty / oxo);

                                                decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                                if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                                {
                                                    totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                                }
                                            }
                                        }
                                    }
                                }

                                // amount is rounded to the base currency once, after the per-row
                                // loop, so the VAT above was computed on the unrounded value.
                                amount = new decimal?(baseCurrency.Round(amount.GetValueOrDefault()));

                                // For journals, the VAT column adds the recorded tax amounts of
                                // debit tax rows that name a component to the VAT computed from
                                // the item field. A recorded tax of 45 plus a computed 30 gives
                                // 75.
                                vatSaleAmount = new decimal?(item.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent) && x.TaxAmount.HasValue && x.Debit.HasValue)
                                    .Sum(x => x.TaxAmount.Value) + totalVatPurchaseAmount);

                                // Outgoing columns 17 and 18 stay zero on purchase rows, so the
                                // running balance only grows by this line's quantity and value.
                                cumulativeStockBalance = new decimal?(decimal.Zero);
                                cumulativeStockValue = new decimal?(decimal.Zero);
                                vatPurchaseAmount = new decimal?(decimal.Zero);
                                mushakReference = "0";
                                closingQuantity = new decimal?(decimal.Zero);
                                closingValue = new decimal?(decimal.Zero);
                                // The transaction type name, such as JournalEntry, goes into
                                // column 21 and decides the first-row formulas later.
                                key = tx.TransactionType.ToString();

                                // Numeric fields are turned into text with ToNumberString, except
                                // quantity.
                                transactionList.Add((lastTransactionDate, ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poQty),
                                    ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poValue), reference, date,
                                    source, address, vatRefFlag, description,
                                    quantity.ToString(), ZaldaFen.Extensions.DecimalExtensions.ToNumberString(totalValue),
                                    ZaldaFen.Extensions.DecimalExtensions.ToNumberString(amount),
                                    ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatSaleAmount),
                                    ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatPurchaseAmount),
                                    mushakReference, key));
                            }
                        }
                    }
                }

                // Production orders add outgoing rows only when the order's finished item is the
                // report item.
                ProductionOrder productionOrderInt
                = tx.Transaction as ProductionOrder;

                if (productionOrderInt != null)
                {
                    // Cost-of-goods figures come from a recalculation over the whole ledger,
                    // narrowed to this order's rows. The finished-item test runs per row but
                    // depends only on the order.
                    GeneralLedgerTransaction[] generalLedgerTransactions2 = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
                        .Where(x => x.Transaction == tx.Transaction && productionOrderInt.FinishedInventoryItem.HasValue && productionOrderInt.FinishedInventoryItem.Value.ToString() == o.Item.Value.ToString()).ToArray();

                    // Keeps cost-of-goods-sold rows posted to an inventory-on-hand account and
                    // groups them by inventory item, giving one register row per group.
                    foreach (var item in generalLedgerTransactions2.Where(x => x.InventoryItem != null && x.IsCostOfGoodsSold && x.GeneralLedgerAccount.IsInventoryOnHand).GroupBy(x => x.InventoryItem))
                    {
                        lastTransactionDate = productionOrderInt.Date.ToLocalShortDisplayString();

                        poQty = new decimal?(decimal.Zero);

                        poValue = new decimal?(decimal.Zero);

                        if (string.IsNullOrWhiteSpace(reference))
                            reference = "";

                        date = productionOrderInt.Date.ToLocalShortDisplayString();

                        source = "";
                        address = "";

                        vatRefFlag = "";

                        // Descriptive and incoming columns stay empty or zero, so the row records
                        // only what left stock.
                        description = "";
                        quantity = new decimal?(decimal.Zero);
                        totalValue = new decimal?(decimal.Zero);
                        amount = new decimal?(decimal.Zero);
                        vatSaleAmount = new decimal?(decimal.Zero);
                        // Column 17 gets the negated quantity and column 18 the negated, rounded
                        // base amount, so movements recorded as negatives become positive
                        // deductions in the closing formulas. Quantities -2 and -3 with amounts
                        // -100 and -150 give 5 and 250.
                        vatPurchaseAmount = new decimal?(item.Sum(x => x.Qty.GetValueOrDefault()) * decimal.MinusOne);
                        mushakReference = baseCurrency.Round(item.Sum(x => x.BaseAmount) * decimal.MinusOne).ToString();

                        key = tx.TransactionType.ToString();

                        transactionList.Add((lastTransactionDate, ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poQty),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poValue), reference, date,
                            source, address, vatRefFlag, description,
                            quantity.ToString(),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(totalValue),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(amount),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatSaleAmount),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatPurchaseAmount),
                            mushakReference, key));
                    }
                }

                // Payments, purchase invoices and expense claims add one row per transaction line,
                // using every ledger row of that line for value and tax.
                if (tx.Transaction is TwoAccountsWebdotNet.Model.Payment ||
                tx.Transaction is TwoAccountsWebdotNet.Model.PurchaseInvoice ||
                tx.Transaction is TwoAccountsWebdotNet.Model.ExpenseClaim)
                {
                    // The counter restarts at 1 for each transaction, while column 1 of the sheet
                    // numbers rows across the whole register.
                    int countMushak61Number = 1;

                    foreach (var item in validGeneralLedgerTransaction.GroupBy(x => x.TransactionLine))
                    {
                        InventoryItem inventoryItem2 = applicationData.SingleOrDefault<InventoryItem>(o.Item.Value);
                        NonInventoryItem nonInventoryItem2 = applicationData.SingleOrDefault<NonInventoryItem>(o.Item.Value);
                        InventoryKit inventoryKit2 = applicationData.SingleOrDefault<InventoryKit>(o.Item.Value);
                        FreightInItem freightInItem2 = o.Item.Value == new Guid("4113e702-25b2-4673-b99f-5f26efe31097") ? applicationData.Single<FreightInItem>() : null;

                        string itemKey = inventoryItem2?.Key.ToString() ?? inventoryKit2?.Key.ToString() ?? nonInventoryItem2?.Key.ToString() ?? freightInItem2?.Key.ToString();

                        serialNumber = countMushak61Number.ToString();
                        lastTransactionDate = item.Max(x => x.Date).ToLocalShortDisplayString();

                        poQty = new decimal?(decimal.Zero);

                        poValue = new decimal?(decimal.Zero);

                        if (string.IsNullOrWhiteSpace(reference))
                            reference = "";

                        date = item.Max(x => x.Date).ToLocalShortDisplayString();
                        // Source, address and vatRefFlag follow the same first-row rules as the
                        // journal builder.
                        source = item.Select(x => x.Contact ?? x.Supplier?.GetCodeAndName() ?? "").FirstOrDefault();
                        address = item.Select(x => x.Supplier?.Address).FirstOrDefault();

                        vatRefFlag = item.Where(x => x.Supplier?.CustomFields != null && x.Supplier.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")))
                            .Select(x => x.Supplier.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                        if (string.IsNullOrWhiteSpace(source))
                            source = "";

                        if (string.IsNullOrWhiteSpace(address))
                            address = "";

                        if (string.IsNullOrWhiteSpace(vatRefFlag))
                            vatRefFlag = "";

                        foreach (GeneralLedgerTransaction glTransaction in item)
                        {
                            description = item.Key.GetDescriptionOrNull(tx.Transaction);
                        }

                        if (item.Key.GetQty(tx.Transaction).HasValue)
                            quantity = item.Key.GetQty(tx.Transaction);

                        if (!item.Key.GetQty(tx.Transaction).HasValue)
                            quantity = decimal.Zero;

                        // Same value rule as for journals: tax rows without a component count
                        // toward the line value.
                        totalValue = new decimal?(item.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))
                            .Sum(x => x.TransactionAmount));

                        amount = new decimal?(decimal.Zero);

                        string itemTaxCode = "";
                        decimal getTaxCodeRate = decimal.Zero;
                        decimal totalVatPurchaseAmount = decimal.Zero;

                        // The item-field calculation repeats the journal logic, including the 0
                        // fallback for non-numeric text and the carried-over rate.
                        if (inventoryItem2 != null)
                        {
                            if (inventoryItem2.CustomFields != null)
                            {
                                foreach (KeyValuePair<Guid, string> kvp in inventoryItem2.CustomFields)
                                {
                                    if (kvp.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                    {
                                        itemTaxCode = kvp.Value.ToString();
                                        bool isNumber = Double.TryParse(itemTaxCode, out _);

                                        if (!isNumber)
                                            itemTaxCode = "0";
                                    }
                                }
                            }

                            if (string.IsNullOrWhiteSpace(itemTaxCode))
                                itemTaxCode = "";

                            if (!string.IsNullOrWhiteSpace(itemTaxCode))
                            {
                                // Parsed as a decimal after the double check; the text is either
                                // the item field or the 0 fallback.
                                decimal itemTaxCodeValue = decimal.Parse(itemTaxCode);

                                foreach (GeneralLedgerTransaction glTransaction in item)
                                {
                                    if (glTransaction.TaxCode != null)
                                    {
                                        TaxCode taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(glTransaction.TaxCode.Key);
                                        getTaxCodeRate = taxCode.Rate;
                                    }

                                    if (!AmountsIncludeTax)
                                    {
                                        decimal? mixedQty = totalValue * itemTaxCodeValue;
                                        amount = (mixedQty / oxo);

                                        decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                        if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                        {
                                            totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                        }
                                    }

                                    if (AmountsIncludeTax)
                                    {
                                        decimal? mixedQty = totalValue * itemTaxCodeValue;
                                        amount = (mixedQty / oxo);

                                        decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                        if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                        {
                                            totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                        }
                                    }
                                }
                            }
                        }

                        if (nonInventoryItem2 != null)
                        {
                            if (nonInventoryItem2.CustomFields != null)
                            {
                                foreach (KeyValuePair<Guid, string> kvp in nonInventoryItem2.CustomFields)
                                {
                                    if (kvp.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                    {
                                        itemTaxCode = kvp.Value.ToString();
                                        bool isNumber = Double.TryParse(itemTaxCode, out _);

                                        if (!isNumber)
                                            itemTaxCode = "0";
                                    }
                                }
                            }

                            if (string.IsNullOrWhiteSpace(itemTaxCode))
                                itemTaxCode = "";

                            if (!string.IsNullOrWhiteSpace(itemTaxCode))
                            {
                                decimal itemTaxCodeValue = decimal.Parse(itemTaxCode);

                                foreach (GeneralLedgerTransaction glTransaction in item)
                                {
                                    if (glTransaction.TaxCode != null)
                                    {
                                        TaxCode taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(glTransaction.TaxCode.Key);
                                        getTaxCodeRate = taxCode.Rate;
                                    }

                                    if (!AmountsIncludeTax)
                                    {
                                        decimal? mixedQty = totalValue * itemTaxCodeValue;
                                        amount = (mixedQty / oxo);

                                        decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                        if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                        {
                                            totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                        }
                                    }

                                    if (AmountsIncludeTax)
                                    {
                                        decimal? mixedQty = totalValue * itemTaxCodeValue;
                                        amount = (mixedQty / oxo);

                                        decimal totalValueMushak61 = decimal.Parse(amount.ToString());

                                        if (getTaxCodeRate.ToString() != "0.0" && getTaxCodeRate != decimal.Zero)
                                        {
                                            totalVatPurchaseAmount = baseCurrency.Round(totalValueMushak61 * getTaxCodeRate / 100);
                                        }
                                    }
                                }
                            }
                        }

                        // Rounded after all rows, so the VAT above used the unrounded amount.
                        amount = new decimal?(baseCurrency.Round(amount.GetValueOrDefault()));

                        // Unlike the journal builder, recorded tax here sums the TransactionAmount
                        // of every tax row that names a component, debit or credit, and then adds
                        // the computed VAT.
                        vatSaleAmount = new decimal?(item.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent))
                            .Sum(x => x.TransactionAmount) + totalVatPurchaseAmount);

                        cumulativeStockBalance = new decimal?(decimal.Zero);
                        cumulativeStockValue = new decimal?(decimal.Zero);
                        vatPurchaseAmount = new decimal?(decimal.Zero);
                        mushakReference = "0";
                        closingQuantity = new decimal?(decimal.Zero);
                        closingValue = new decimal?(decimal.Zero);

                        key = tx.TransactionType.ToString();

                        transactionList.Add((lastTransactionDate, ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poQty),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(poValue), reference, date,
                            source, address, vatRefFlag, description,
                            quantity.ToString(), ZaldaFen.Extensions.DecimalExtensions.ToNumberString(totalValue),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(amount),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatSaleAmount),
                            ZaldaFen.Extensions.DecimalExtensions.ToNumberString(vatPurchaseAmount),
                            mushakReference, key));

                        // Advances the per-transaction counter after the row is added.
                        countMushak61Number += 1;
                    }
                }
            }

            // The sheet has no header row, so sheet row n holds the nth tuple.
            int excelRowCell = 1;

            foreach (var transaction in transactionList)
            {
                var tx = transaction;

                // Column 1 numbers the rows across the whole register.
                mushak61sWorksheet.Cell(excelRowCell, 1).Value = excelRowCell;
                mushak61sWorksheet.Cell(excelRowCell, 2).Value = tx.lastTransactionDate;
                // Opening quantity and value are written as values first. From row 2 on, formulas
                // replace them, so only row 1 keeps the stored text.
                mushak61sWorksheet.Cell(excelRowCell, 3).Value = tx.poQty;
                mushak61sWorksheet.Cell(excelRowCell, 4).Value = tx.poValue;

                mushak61sWorksheet.Cell(excelRowCell, 4).Style.NumberFormat.Format = format;

                // Rows after the first open with the previous row's closing quantity from column S
                // and closing value from column T. If row 1 closes at S1 = 10 and T1 = 1000, row 2
                // opens with C2 = 10 and D2 = 1000.
                if (excelRowCell > 1)
                {
                    mushak61sWorksheet.Cell(excelRowCell, 3).FormulaA1 = "=S" + (excelRowCell - 1);
                    mushak61sWorksheet.Cell(excelRowCell, 4).FormulaA1 = "=T" + (excelRowCell - 1);

                    mushak61sWorksheet.Cell(excelRowCell, 4).Style.NumberFormat.Format = format;
                }

                mushak61sWorksheet.Cell(excelRowCell, 5).Value = tx.reference;
                mushak61sWorksheet.Cell(excelRowCell, 6).Value = tx.date;
                mushak61sWorksheet.Cell(excelRowCell, 7).Value = tx.source;
                mushak61sWorksheet.Cell(excelRowCell, 8).Value = tx.address;
                mushak61sWorksheet.Cell(excelRowCell, 9).Value = tx.vatRefFlag;
                mushak61sWorksheet.Cell(excelRowCell, 10).Value = tx.description;
                mushak61sWorksheet.Cell(excelRowCell, 11).Value = tx.quantity;
                mushak61sWorksheet.Cell(excelRowCell, 12).Value = tx.totalValue;
                mushak61sWorksheet.Cell(excelRowCell, 12).Style.NumberFormat.Format = format;
                mushak61sWorksheet.Cell(excelRowCell, 13).Value = tx.amount;
                mushak61sWorksheet.Cell(excelRowCell, 13).Style.NumberFormat.Format = format;
                mushak61sWorksheet.Cell(excelRowCell, 14).Value = tx.vatSaleAmount;
                mushak61sWorksheet.Cell(excelRowCell, 14).Style.NumberFormat.Format = format;
                // Columns O and P hold opening plus incoming quantity and value, before any
                // outgoing amounts are taken off.
                mushak61sWorksheet.Cell(excelRowCell, 15).FormulaA1 = string.Format("=(C{0}+K{1})", excelRowCell, excelRowCell);
                mushak61sWorksheet.Cell(excelRowCell, 16).FormulaA1 = string.Format("=(D{0}+L{1})", excelRowCell, excelRowCell);
                mushak61sWorksheet.Cell(excelRowCell, 16).Style.NumberFormat.Format = format;
                // Columns Q and R hold outgoing quantity and value, which are zero except on
                // production rows. mushakReference is parsed back to a number so the formulas can
                // subtract it.
                mushak61sWorksheet.Cell(excelRowCell, 17).Value = tx.vatPurchaseAmount;
                mushak61sWorksheet.Cell(excelRowCell, 18).Value = decimal.Parse(tx.mushakReference);
                mushak61sWorksheet.Cell(excelRowCell, 18).Style.NumberFormat.Format = format;
                // Closing quantity S is opening plus incoming minus outgoing, and T does the same
                // for value. C2 = 10, K2 = 0 and Q2 = 4 give S2 = 6.
                mushak61sWorksheet.Cell(excelRowCell, 19).FormulaA1 = string.Format("=C{0}+K{1}-Q{2}", excelRowCell, excelRowCell, excelRowCell);
                mushak61sWorksheet.Cell(excelRowCell, 20).FormulaA1 = string.Format("=D{0}+L{1}-R{2}", excelRowCell, excelRowCell, excelRowCell);

                // Row 1 has no previous row. A production row closes at Q1 and R1. Any other row
                // closes at C1+K1 and D1+L1, which matches the general formula because Q1 and R1
                // are zero for those rows.
                if (excelRowCell == 1)
                {
                    mushak61sWorksheet.Cell(excelRowCell, 19).FormulaA1 = string.Format("=Q{0}", excelRowCell);

                    if (tx.key != "ProductionOrder")
                    {
                        mushak61sWorksheet.Cell(excelRowCell, 19).FormulaA1 = string.Format("=C{0}+K{1}", excelRowCell, excelRowCell);
                    }

                    mushak61sWorksheet.Cell(excelRowCell, 20).FormulaA1 = string.Format("=R{0}", excelRowCell);

                    if (tx.key != "ProductionOrder")
                    {
                        mushak61sWorksheet.Cell(excelRowCell, 20).FormulaA1 = string.Format("=D{0}+L{1}", excelRowCell, excelRowCell);
                    }
                }

                mushak61sWorksheet.Cell(excelRowCell, 20).Style.NumberFormat.Format = format;
                // The type name in column 21 also becomes the last HTML cell of a data row.
                mushak61sWorksheet.Cell(excelRowCell, 21).Value = tx.key;

                excelRowCell++;
            }

            // The totals row goes directly below the last register row, and its sums cover every
            // register row from row 1.
            int getLastRowUsedCell = mushak61sWorksheet.LastRowUsed().RowNumber() + 1;

            // Only the opening, opening-plus-incoming and closing columns are summed; the incoming
            // and outgoing columns get no total.
            mushak61sWorksheet.Cell(getLastRowUsedCell, 3).FormulaA1 = string.Format("=SUM(C1:C{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 4).FormulaA1 = string.Format("=SUM(D1:D{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 4).Style.NumberFormat.Format = format;

            mushak61sWorksheet.Cell(getLastRowUsedCell, 15).FormulaA1 = string.Format("=SUM(O1:O{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 16).FormulaA1 = string.Format("=SUM(P1:P{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 16).Style.NumberFormat.Format = format;
            mushak61sWorksheet.Cell(getLastRowUsedCell, 19).FormulaA1 = string.Format("=SUM(S1:S{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 20).FormulaA1 = string.Format("=SUM(T1:T{0})", getLastRowUsedCell - 1);
            mushak61sWorksheet.Cell(getLastRowUsedCell, 20).Style.NumberFormat.Format = format;


            // Reading formatted strings makes ClosedXML evaluate the formulas in memory, so the
            // totals are available before the file is saved.
            string getTotalPoQty = mushak61sWorksheet.Cell(getLastRowUsedCell, 3).GetFormattedString();
            string getTotalPoValue = mushak61sWorksheet.Cell(getLastRowUsedCell, 4).GetFormattedString();
            string getTotalQty = mushak61sWorksheet.Cell(getLastRowUsedCell, 15).GetFormattedString();
            string getTotalAmount = mushak61sWorksheet.Cell(getLastRowUsedCell, 16).GetFormattedString();
            string getVatSaleAmount = mushak61sWorksheet.Cell(getLastRowUsedCell, 19).GetFormattedString();
            string getVatPurchaseAmount = mushak61sWorksheet.Cell(getLastRowUsedCell, 20).GetFormattedString();

            // The # pattern prints nothing before the point for values below one, so the first dot
            // is replaced with 0. to give 0.50 or -0.50. The count of 1 leaves any later dots
            // unchanged.
            if (getTotalPoQty.StartsWith(".") || getTotalPoQty.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getTotalPoQty, "0.", 1);

                getTotalPoQty = newText;
            }

            if (getTotalPoValue.StartsWith(".") || getTotalPoValue.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getTotalPoValue, "0.", 1);

                getTotalPoValue = newText;
            }

            if (getTotalQty.StartsWith(".") || getTotalQty.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getTotalQty, "0.", 1);

                getTotalQty = newText;
            }

            if (getTotalAmount.StartsWith(".") || getTotalAmount.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getTotalAmount, "0.", 1);

                getTotalAmount = newText;
            }

            if (getVatSaleAmount.StartsWith(".") || getVatSaleAmount.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getVatSaleAmount, "0.", 1);

                getVatSaleAmount = newText;
            }

            if (getVatPurchaseAmount.StartsWith(".") || getVatPurchaseAmount.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(getVatPurchaseAmount, "0.", 1);

                getVatPurchaseAmount = newText;
            }

            // A new Guid file name under a shared temp subfolder keeps each workbook save apart.
            // The folder is created on first use.
            Guid guid = Guid.NewGuid();
            string getSalesTemplatesTempFilesDirectory = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");

            if (!Directory.Exists(getSalesTemplatesTempFilesDirectory))
            {
                Directory.CreateDirectory(getSalesTemplatesTempFilesDirectory);
            }

            string web = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", guid.ToString() + ".xlsx");
            // The workbook is written to disk so it can be reopened below. The file is deleted
            // once the HTML rows are built.
            mushak61s.SaveAs(web);


            // Re-Formatting
            if (transactions != null && transactions.Any())
            {
                // Reopens the saved file and adds the 0 prefix to every used cell whose formatted
                // text starts with a bare dot and parses as a number, the same repair as for the
                // totals.
                XLWorkbook excelWorkbook = new XLWorkbook(web);
                IXLWorksheet excelWorksheet = excelWorkbook.Worksheet(1);

                var rowCount = excelWorksheet.LastRowUsed().RowNumber();
                var columnCount = excelWorksheet.LastColumnUsed().ColumnNumber();

                for (int row = 1; row <= rowCount; row++)
                {
                    for (int col = 1; col <= columnCount; col++)
                    {
                        string excelCellFormattedString = excelWorksheet.Cell(row, col).GetFormattedString();
                        bool isNumberFormattedString = Double.TryParse(excelCellFormattedString, out _);

                        if (excelCellFormattedString.StartsWith(".") || excelCellFormattedString.StartsWith("-."))
                        {
                            if (isNumberFormattedString)
                            {
                                Regex regex = new Regex(Regex.Escape("."));
                                string newText = regex.Replace(excelCellFormattedString, "0.", 1);

                                // Leaves the totals row and columns C, K, O, Q and S as they are.
                                // In every other column the cell value is replaced with the
                                // repaired text and the pattern is set again.
                                if (excelWorksheet.LastRowUsed().RowNumber() != row)
                                {
                                    if (col != 3 && col != 11 && col != 15 && col != 17 && col != 19)
                                    {
                                        excelWorksheet.Cell(row, col).Value = newText;
                                        excelWorksheet.Cell(row, col).Style.NumberFormat.Format = format;
                                    }
                                }
                            }
                        }
                    }
                }

                // Saved over the same temporary file so the HTML step reads the repaired text.
                excelWorkbook.SaveAs(web);
            }
            // Re-Formatting

            var appData = new XLWorkbook(web);
            // Another workbook instance reads the repaired file. Rows are walked from 1, which
            // relies on the used rows being the register rows followed directly by the totals row.
            var workSheet = appData.Worksheet(1);

            int rowsCount = workSheet.RowsUsed().Count();
            int excelColumnCount = workSheet.LastColumnUsed().ColumnNumber();

            for (int i = 1; i <= rowsCount; i++)
            {
                // Every row except the last becomes a data row with all 21 cells HTML-encoded.
                if (workSheet.LastRowUsed().RowNumber() != i)
                {
                    // The format string has 21 placeholders in column order. Columns 5 to 9 are
                    // left-aligned and the row number is centred.
                    string tableLayout = string.Format(@"<tr> <td class=""tg-0lax"" style=""text-align: center;"">{0}</td> <td class=""tg-0lax"">{1}</td> <td class=""tg-0lax"">{2}</td> <td class=""tg-0lax"">{3}</td> <td class=""tg-0lax"" style=""text-align: left;"">{4}</td> <td class=""tg-0lax"" style=""text-align: left;"">{5}</td> <td class=""tg-0lax"" style=""text-align: left;"">{6}</td> <td class=""tg-0lax"" style=""text-align: left;"">{7}</td> <td class=""tg-0lax"" style=""text-align: left;"">{8}</td> <td class=""tg-0lax"">{9}</td> <td class=""tg-0lax"">{10}</td> <td class=""tg-0lax"">{11}</td> <td class=""tg-0lax"">{12}</td> <td class=""tg-0lax"">{13}</td> <td class=""tg-0lax"">{14}</td> <td class=""tg-0lax"">{15}</td> <td class=""tg-0lax"">{16}</td> <td class=""tg-0lax"">{17}</td> <td class=""tg-0lax"">{18}</td> <td class=""tg-0lax"">{19}</td> <td class=""tg-0lax"">{20}</td> </tr>",
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 1).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 2).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 3).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 4).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 5).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 6).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 7).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 8).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 9).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 10).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 11).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 12).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 13).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 14).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 15).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 16).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 17).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 18).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 19).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 20).GetFormattedString()),
                                System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 21).GetFormattedString())
                    );

                    tableString.Add(tableLayout);
                }

                // The last used row is the totals row. Its label spans the first two cells, and
                // the repaired totals take the place of the sheet's own formatted sums.
                if (workSheet.LastRowUsed().RowNumber() == i)
                {
                    // Placeholders 0 and 1 are columns C and D, 2 to 11 are columns 5 to 14, 12
                    // and 13 are O and P, 14 and 15 are Q and R, and 16 and 17 are S and T. A
                    // trailing empty cell stands for column 21.
                    string tableLayout = string.Format(@"<tr> <td class=""tg-6ic8"" colspan=""2"">Total :</td> <td class=""tg-fymr"" style=""text-align: end;"">{0}</td> <td class=""tg-fymr"" style=""text-align: end;"">{1}</td> <td class=""tg-fymr"">{2}</td> <td class=""tg-fymr"">{3}</td> <td class=""tg-fymr"">{4}</td> <td class=""tg-fymr"">{5}</td> <td class=""tg-fymr"">{6}</td> <td class=""tg-fymr"">{7}</td> <td class=""tg-fymr"">{8}</td> <td class=""tg-fymr"">{9}</td> <td class=""tg-fymr"">{10}</td> <td class=""tg-fymr"">{11}</td> <td class=""tg-fymr"" style=""text-align: end;"">{12}</td> <td class=""tg-fymr"" style=""text-align: end;"">{13}</td> <td class=""tg-fymr"" style=""text-align: end;"">{14}</td> <td class=""tg-fymr"">{15}</td> <td class=""tg-fymr"" style=""text-align: end;"">{16}</td> <td class=""tg-fymr"" style=""text-align: end;"">{17}</td> <td class=""tg-fymr""></td> </tr>",
                        getTotalPoQty,
                        getTotalPoValue,
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 5).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 6).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 7).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 8).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 9).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 10).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 11).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 12).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 13).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 14).GetFormattedString()),
                        getTotalQty,
                        getTotalAmount,
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 17).GetFormattedString()),
                        System.Net.WebUtility.HtmlEncode(workSheet.Cell(i, 18).GetFormattedString()),
                        getVatSaleAmount,
                        getVatPurchaseAmount
                    );

                    tableString.Add(tableLayout);
                }
            }

            // The temporary workbook is removed once every row has been read.
            if (File.Exists(web))
            {
                File.Delete(web);
            }

            string htmlTemplate = "";

            // The template file lives in the application's Data folder. When it is missing,
            // htmlTemplate stays empty and only the print script is written.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.1.html");

            if (File.Exists(filePath))
            {
                string readHtmlFile = File.ReadAllText(filePath);

                // The template is used as a composite format string. Slots 0 to 4 take the
                // business name, address, BIN, item name and the joined rows, so literal braces in
                // the template must be doubled.
                htmlTemplate = String.Format(readHtmlFile,
                    System.Net.WebUtility.HtmlEncode(businesName),
                    System.Net.WebUtility.HtmlEncode(BusinessAddress),
                    System.Net.WebUtility.HtmlEncode(BIN),
                    System.Net.WebUtility.HtmlEncode(stockItemName),
                    string.Join("", tableString)
                );

                // Removes every script block from the filled template, so the only script this
                // method writes is the print helper below.
                htmlTemplate = Regex.Replace(htmlTemplate, "<script[^>]*>[\\s\\S]*?</script>", "");
            }

            // The report is written inside a Div built with these arguments, template first and
            // script second.
            using (Div(null, null, null, null, null, null, "mushakPrint", "padding: 30px;width: 0px;", null, null))
            {
                Write(htmlTemplate);
                // The script replaces each table-cell button labelled with either print caption
                // with a button that calls printDivMushak, labelled with Strings.PrintMushak. That
                // function joins the inner HTML of every element with class
                // htmlTemplateMushak_6_1, adding a page break after each. It then writes the
                // result into a new window, prints it and closes the window.
                Write("<script type=\"text/javascript\">" +
                                        @"Array.from(document.querySelectorAll('td button')).forEach((element, index) => { " +
                                            "if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { " +
                                                "element.parentElement.insertAdjacentHTML('beforeend', '" +
                                                    @"<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">" + Strings.PrintMushak + @"</button>" + "'); " +
                                                "element.remove() " +
                                            "} " +
                                        "}); " +
                                        "/* print */ " +
                                        "function printDivMushak() { " +
                                            "var printContents = ''; " +
                                            "Array.from(document.querySelectorAll('.htmlTemplateMushak_6_1')).forEach((element, index) => { " +
                                                "printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; " +
                                            "}); " +
                                            "var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); " +
                                            "winPrint.document.write(printContents); " +
                                            "winPrint.document.close(); " +
                                            "winPrint.focus(); " +
                                            "winPrint.print(); " +
                                            "winPrint.close(); " +
                                        "}" +
                    "</script>");
            }
        }
    }
}
