/*
 * Builds an item register for one Mushak61 record and writes it into the page as HTML. InnerGet3
 * collects the ledger postings of the record's item between FromDate and ToDate and turns each
 * matching transaction line into a tuple of sixteen strings. It lays those tuples out in a
 * ClosedXML worksheet whose formulas carry running quantity and value balances, with a totals row
 * at the end. The workbook is saved to a temporary file, numbers that begin with a dot are
 * rewritten, the file is reopened, and each sheet row becomes an HTML table row before the file is
 * deleted. Those rows and the company details then fill a language-specific HTML template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using HttpFramework.Html;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak61s
{
    /// <summary>
    /// A view of one Mushak61 record, located through FileID and Key; ProtoContract marks the class
    /// for protobuf-net serialisation.
    /// </summary>
    [ProtoContract]
    internal sealed class Mushak61View : NakedView<Mushak61>
    {
        /// <summary>
        /// Looks the record up by Key in the FileID data. A missing record gives a null title;
        /// otherwise the title is the record's FromDate in local short display form.
        /// </summary>
        internal override string GetTitle()
        {
            Mushak61 o = ApplicationData.Get(FileID).SingleOrDefault<Mushak61>(Key);
            if (o == null)
            {
                return null;
            }
            return o.FromDate.ToLocalShortDisplayString();
        }

        /// <summary>
        /// Editing opens a Mushak61Form bound to the same FileID and Key, so the form acts on the
        /// record this view shows.
        /// </summary>
        protected override Form GetEditHandler()
        {
            return new Mushak61Form
            {
                FileID = FileID,
                Key = Key
            };
        }

        /// <summary>
        /// Renders the register for record o; the name argument is not read here. Nothing at all is
        /// written when o is null, when it has no Item, or when no ledger postings match, because
        /// each of those cases returns before the HTML template and the print script are produced.
        /// </summary>
        protected override void InnerGet3(Mushak61 o, string name)
        {
            // Divisor that turns percentages into fractions in the duty and tax formulas, e.g. 20
            // percent of 1000 is 1000 * 20 / 100 = 200.
            const int percent = 100;

            if (o == null || !o.Item.HasValue) return;

            // Company details for the template header: the name, the address, and the value of one
            // fixed-key custom field, which is placed in CompanyBin.
            var companyInfo = ApplicationData.Get(FileID).Single<Model.BusinessDetails>();
            var CompanyName = companyInfo.Name;
            var CompanyAddress = "";
            var CompanyBin = "";

            // A blank company name would leave the header empty, so FileID is shown in its place.
            if (string.IsNullOrWhiteSpace(CompanyName)) CompanyName = FileID;

            // CustomFields may be null. CompanyBin stays an empty string when no field has the key
            // compared below, and a match overwrites it with the field's text.
            if (companyInfo.CustomFields != null)
            {
                foreach (var cf in companyInfo.CustomFields)
                {
                    if (cf.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        CompanyBin = cf.Value.ToString();
                    }
                }
            }

            // A null or whitespace address becomes an empty string before it is HTML-encoded into
            // the template.
            CompanyAddress = companyInfo.Address;
            if (string.IsNullOrWhiteSpace(CompanyAddress)) CompanyAddress = "";

            // Selects postings of journal entries, production orders, payments, purchase invoices
            // and expense claims that carry an item. It keeps only this record's item and dates
            // from FromDate to ToDate inclusive. Ordering by date and then by AccountAmount > 0
            // descending puts each day's debit-side postings first. GroupBy then keeps one entry
            // per transaction, in the order its first posting appears, paired with its runtime
            // class name, e.g. "ProductionOrder"; the worksheet code compares against that name
            // later.
            var transactionTypes = new GeneralLedger(FileID).Where<GeneralLedgerTransaction>(x => (x.Transaction is JournalEntry || x.Transaction is ProductionOrder || x.Transaction is Payment || x.Transaction is PurchaseInvoice || x.Transaction is ExpenseClaim) && (x.InventoryItem != null || x.NonInventoryItem != null || x.InventoryKit != null)).Where(x => x.Item.Key.ToString() == o.Item.Value.ToString() && x.Date >= o.FromDate && x.Date <= o.ToDate && x.Transaction.IsGeneralLedgerTransaction()).OrderBy(x => x.Date).ThenByDescending(x => x.AccountAmount > 0).GroupBy(x => x.Transaction).Select(x => new { Transaction = x.Key, TransactionType = x.Key.GetType().Name }).Select(x => x);

            // With no transactions in range, the method ends here, before any workbook, temporary
            // file or HTML is produced.
            if (transactionTypes == null || !transactionTypes.Any()) return;

            var database = ApplicationData.Get(FileID);
            // The base currency supplies the decimal places for the mask and the Round used for
            // every money figure below.
            var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
            var dateAndNumberFormat = database.Single<DateAndNumberFormat>();
            // mask stays empty when no number format is stored; otherwise it is built from the
            // stored grouping.
            string mask = "";

            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                // The stored number format is a base64 string holding a protobuf message, from
                // which only the group separator and the group sizes are used.
                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    DateAndNumberFormat.NumberFormatParts numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);
                    NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                    // The decimal digits come from the base currency, and the decimal separator is
                    // fixed to '.', which the leading-dot rewrites further down rely on.
                    numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces);
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    numberFormatInfo.NumberGroupSeparator = numberFormatParts.GroupSeparator;
                    numberFormatInfo.NumberGroupSizes = numberFormatParts.GroupSizes;
                    // Formats 123456789 and turns each digit 1–9 into '#' to give the Excel mask.
                    // With separator ',', sizes [3] and 2 places, "123,456,789.00" becomes
                    // "###,###,###.00"; sizes [3,2] give "12,34,56,789.00" and so
                    // "##,##,##,###.00". The zeros after the point stay as required digits, but no
                    // digit before the point is required, so 0.5 is displayed as ".50".
                    mask = Regex.Replace(123456789.ToString("N", numberFormatInfo), "[1-9]", "#");
                }
            }

            string itemName = "";
            // The item key is tried as an inventory item, a non-inventory item and a kit. The
            // lookup that finds a record supplies the name and, further down, the custom field
            // that holds the duty percent.
            InventoryItem inventoryItem = database.SingleOrDefault<InventoryItem>(o.Item.Value);
            NonInventoryItem nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(o.Item.Value);
            InventoryKit inventoryKit = database.SingleOrDefault<InventoryKit>(o.Item.Value);
            FreightInItem freightInItem = null;

            // Only this one fixed item key is looked up as the freight-in item, whose name is the
            // last fallback for itemName.
            if (o.Item.Value == Guid.Parse("4113e702-25b2-4673-b99f-5f26efe31097"))
            {
                freightInItem = database.Single<FreightInItem>();
            }

            // The first non-null name wins, in the order inventory item, non-inventory item, kit,
            // freight-in item.
            itemName = inventoryItem?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode ?? freightInItem?.GetNameWithCode();

            // Key of the supplier custom field whose value fills the register's customerBin
            // column.
            Guid supplierBinField = new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40");

            // These row fields live outside the transaction loop and are overwritten for each row.
            // Every path below assigns each of them before adding a tuple, so nothing carries from
            // one row to the next except challanNo, which the type checks set once per
            // transaction.
            string transactionDate = "";
            decimal? openingQty = null;
            decimal? openingValue = null;
            string challanNo = "";
            string challanDate = "";
            string customerName = "";
            string customerAddress = "";
            string customerBin = "";
            string transactionDescription = "";
            decimal? itemQty = null;
            decimal? itemValue = null;
            decimal? itemOtherTaxAmount = null;
            decimal? itemTotalTax = null;
            decimal? itemUsedQty = null;
            string itemUsedValue = "";
            string transactionType = "";

            // list gathers the finished HTML rows. The worksheet is built in memory first, and its
            // formulas and formatted text are what those rows are later read from.
            List<string> list = new List<string>();
            XLWorkbook workbook = new XLWorkbook();
            // The single sheet is later reopened as Worksheet(1), so it must stay the first sheet
            // in the workbook.
            IXLWorksheet worksheet = workbook.Worksheets.Add("LanlaToWeb");
            // One tuple per register row, with every value already converted to a string. The
            // fields map in order to worksheet columns 2–14, 17, 18 and 21; column 1 and the
            // balance columns are counters or formulas added when the sheet is written.
            List<(string transactionDate, string openingQty, string openingValue, string challanNo, string challanDate, string customerName, string customerAddress, string customerBin, string transactionDescription, string itemQty, string itemValue, string itemOtherTaxAmount, string itemTotalTax, string itemUsedQty, string itemUsedValue, string transactionType)> tuplelist = new List<(string, string, string, string, string, string, string, string, string, string, string, string, string, string, string, string)>();

            foreach (var transactionType2 in transactionTypes)
            {
                // All postings of the transaction are fetched again in full, not only the item's
                // filtered ones, so tax postings and other lines of the same transaction are
                // available. accountNodeTransactions keeps only those tied to a transaction line.
                GeneralLedgerTransaction[] generalLedgerTransactions = transactionType2.Transaction.GetGeneralLedgerTransactions(database);
                GeneralLedgerTransaction[] accountNodeTransactions = generalLedgerTransactions.Where(x => x.TransactionLine != null).ToArray();
                // Whether the document's amounts include tax, as set by the type checks below;
                // journal entries and production orders are treated as inclusive.
                bool IsTaxInclusive = false;

                // Each type check sets IsTaxInclusive and builds challanNo from the reference, an
                // em dash and the document date. A reference "INV-7" gives "INV-7 — " followed by
                // the date; a blank reference still leaves the dash and the date.
                if (transactionType2.Transaction is Receipt receipt)
                {
                    IsTaxInclusive = !receipt.AmountsAreTaxExclusive;
                    string referenceNo = receipt.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = receipt.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                // A payment's flag says whether amounts exclude tax, so it is negated to mean
                // inclusive.
                if (transactionType2.Transaction is Payment payment)
                {
                    IsTaxInclusive = !payment.AmountsAreTaxExclusive;
                    string referenceNo = payment.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = payment.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is PurchaseQuote purchaseQuote)
                {
                    IsTaxInclusive = purchaseQuote.AmountsIncludeTax;
                    string referenceNo = purchaseQuote.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = purchaseQuote.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is PurchaseOrder purchaseOrder)
                {
                    IsTaxInclusive = purchaseOrder.AmountsIncludeTax;
                    string referenceNo = purchaseOrder.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = purchaseOrder.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                // Invoice and note documents use IssueDate rather than Date for the date part of
                // challanNo.
                if (transactionType2.Transaction is PurchaseInvoice purchaseInvoice)
                {
                    IsTaxInclusive = purchaseInvoice.AmountsIncludeTax;
                    string referenceNo = purchaseInvoice.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = purchaseInvoice.IssueDate.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is DebitNote debitNote)
                {
                    IsTaxInclusive = debitNote.AmountsIncludeTax;
                    string referenceNo = debitNote.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = debitNote.IssueDate.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is SalesQuote salesQuote)
                {
                    IsTaxInclusive = salesQuote.AmountsIncludeTax;
                    string referenceNo = salesQuote.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = salesQuote.IssueDate.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is SalesOrder salesOrder)
                {
                    IsTaxInclusive = salesOrder.AmountsIncludeTax;
                    string referenceNo = salesOrder.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = salesOrder.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is SalesInvoice salesInvoice)
                {
                    IsTaxInclusive = salesInvoice.AmountsIncludeTax;
                    string referenceNo = salesInvoice.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = salesInvoice.IssueDate.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is CreditNote creditNote)
                {
                    IsTaxInclusive = creditNote.AmountsIncludeTax;
                    string referenceNo = creditNote.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = creditNote.IssueDate.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is ExpenseClaim expenseClaim)
                {
                    IsTaxInclusive = expenseClaim.AmountsIncludeTax;
                    string referenceNo = expenseClaim.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = expenseClaim.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                // Journal entries and production orders have no tax-inclusion setting read here
                // and are treated as tax inclusive.
                if (transactionType2.Transaction is JournalEntry journalEntry)
                {
                    IsTaxInclusive = true;
                    string referenceNo = journalEntry.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = journalEntry.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                if (transactionType2.Transaction is ProductionOrder productionOrder)
                {
                    IsTaxInclusive = true;
                    string referenceNo = productionOrder.Reference;
                    if (string.IsNullOrWhiteSpace(referenceNo)) referenceNo = "";
                    string referenceDate = productionOrder.Date.ToLocalShortDisplayString();
                    challanNo = referenceNo + " — " + referenceDate;
                }

                // Journal entries add rows only when three things hold: the line postings sum to
                // zero, the entry is marked as a purchase for tax purposes, and it has a tax
                // posting with a rate.
                if (transactionType2.Transaction is JournalEntry)
                {
                    // Sums TransactionAmount over the postings tied to a transaction line; only a
                    // total of exactly zero continues.
                    if (generalLedgerTransactions.Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount) == 0)
                    {
                        var journalEntryChallan = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionType2.Transaction.Key);
                        var generalLedgerTransactionA = transactionType2.Transaction.GetGeneralLedgerTransactions(database);
                        var generalLedgerTransactionDebit = generalLedgerTransactionA.Where(x => x.TransactionLine != null && x.Debit.HasValue).ToArray();
                        // journalTaxRate is the first tax posting's rate as text. With no tax
                        // posting, or a null rate, FirstOrDefault yields a null decimal?, whose
                        // ToString is "", so the check below skips the entry.
                        string journalTaxRate = generalLedgerTransactionA.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                        // journalEntryChallan is read by the transaction's own key, so it is the
                        // same journal entry, used here for its tax purpose and its lines.
                        if (journalEntryChallan.ForTaxPurposesThisIs == TaxTransactionType.Purchase && !string.IsNullOrWhiteSpace(journalTaxRate))
                        {
                            // Debit postings of this item are grouped by their transaction line,
                            // and each line produces one register row.
                            foreach (var generalLedgerTransaction in generalLedgerTransactionDebit.Where(x => x.Item.Key.ToString() == o.Item.Value.ToString()).GroupBy(x => x.TransactionLine))
                            {
                                // The row date and the challan date are the latest posting date in
                                // the line's group. The opening figures start at zero and are
                                // replaced by worksheet formulas from the second row on.
                                transactionDate = generalLedgerTransaction.Max(x => x.Date).ToLocalShortDisplayString();
                                openingQty = 0;
                                openingValue = 0;
                                if (string.IsNullOrWhiteSpace(challanNo)) challanNo = "";
                                challanDate = generalLedgerTransaction.Max(x => x.Date).ToLocalShortDisplayString();

                                // The supplier comes from the first journal line that names an
                                // accounts payable supplier existing in the data. When no line
                                // does, name, address and BIN fall back to the postings' own
                                // Supplier, with Contact as the name of last resort.
                                Supplier supplier = journalEntryChallan.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => database.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).FirstOrDefault(x => x != null);

                                customerName = supplier?.GetCodeAndName() ?? generalLedgerTransaction.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                                customerAddress = supplier?.Address ?? generalLedgerTransaction.Select(x => x.Supplier?.Address).FirstOrDefault();
                                customerBin = supplier?.CustomFields?.GetValueOrDefault(supplierBinField) ?? generalLedgerTransaction.Select(x => x.Supplier?.CustomFields?.GetValueOrDefault(supplierBinField)).FirstOrDefault() ?? "";

                                // Blank or null party fields become empty strings, so the tuple
                                // and the HTML cells never hold null.
                                if (string.IsNullOrWhiteSpace(customerName)) customerName = "";
                                if (string.IsNullOrWhiteSpace(customerAddress)) customerAddress = "";
                                if (string.IsNullOrWhiteSpace(customerBin)) customerBin = "";

                                foreach (var x in generalLedgerTransaction)
                                {
                                    transactionDescription = generalLedgerTransaction.Key.GetDescriptionOrNull(transactionType2.Transaction);
                                }
                                // Uses the line's quantity, or 0 when it has none. itemQty is
                                // later written with ToString rather than ToNumberString, and its
                                // column gets no mask.
                                if (generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).HasValue) itemQty = generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).Value;
                                if (!generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).HasValue) itemQty = 0;

                                // itemValue is the net value of the line: every non-tax posting
                                // plus any tax posting without a TaxComponent. E.g. postings of
                                // 1000 net and 150 tax with a component give 1000.
                                itemValue = generalLedgerTransaction.Where(x => (!x.IsTaxTransaction || x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
                                itemOtherTaxAmount = 0;

                                // tax, taxRate and otherTax are declared inside the line loop, so
                                // a duty percent or rate from one line never reaches the next.
                                string tax = "";
                                decimal taxRate = 0;
                                decimal otherTax = 0;

                                // Supplementary duty applies when the inventory item has a custom
                                // field with this fixed key; non-inventory items use a different
                                // key below.
                                if (inventoryItem != null)
                                {
                                    if (inventoryItem.CustomFields != null)
                                    {
                                        foreach (var customField in inventoryItem.CustomFields)
                                        {
                                            if (customField.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                            {
                                                // A value that does not parse as a number becomes
                                                // "0", so decimal.Parse below receives numeric text.
                                                // A missing field leaves tax empty, which skips the
                                                // duty calculation.
                                                tax = customField.Value.ToString();

                                                if (!double.TryParse(tax, out _))
                                                {
                                                    tax = "0";
                                                }
                                            }
                                        }
                                    }

                                    // A whitespace-only field value is treated like a missing one.
                                    if (string.IsNullOrWhiteSpace(tax)) tax = "";

                                    if (!string.IsNullOrWhiteSpace(tax))
                                    {
                                        // The percent is read as a decimal, e.g. "20" gives 20;
                                        // "0" still runs the loop but produces zero duty and zero
                                        // tax on duty.
                                        var supplementaryDutyPercent = decimal.Parse(tax);

                                        // Every posting of the line is visited. The last posting
                                        // with a TaxCode decides taxRate, and the duty amount is
                                        // recomputed from itemValue on each pass.
                                        foreach (var generalLedgerTransaction2 in generalLedgerTransaction)
                                        {
                                            if (generalLedgerTransaction2.TaxCode != null)
                                            {
                                                var taxObject = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(generalLedgerTransaction2.TaxCode.Key);
                                                taxRate = taxObject.GetTaxRateMushak();
                                            }

                                            // Duty = itemValue × percent / 100, and tax on duty =
                                            // Round(duty × rate / 100). E.g. value 1000, duty 20
                                            // and rate 15 give 200 and 30. The inclusive branch
                                            // below uses the same formulas.
                                            if (IsTaxInclusive == false)
                                            {
                                                var multiply = itemValue * supplementaryDutyPercent;
                                                itemOtherTaxAmount = multiply / percent;
                                                // When the rate is zero the tax on duty is skipped,
                                                // leaving otherTax at 0.
                                                if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                                {
                                                    otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                                }
                                            }
                                            if (IsTaxInclusive == true)
                                            {
                                                var multiply = itemValue * supplementaryDutyPercent;
                                                itemOtherTaxAmount = multiply / percent;
                                                if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                                {
                                                    otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                                }
                                            }
                                        }
                                    }
                                }

                                // Same duty calculation for a non-inventory item, reading the
                                // percent from its own custom field key.
                                if (nonInventoryItem != null)
                                {
                                    if (nonInventoryItem.CustomFields != null)
                                    {
                                        foreach (var customField in nonInventoryItem.CustomFields)
                                        {
                                            if (customField.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                            {
                                                tax = customField.Value.ToString();

                                                if (!double.TryParse(tax, out _))
                                                {
                                                    tax = "0";
                                                }
                                            }
                                        }
                                    }

                                    if (string.IsNullOrWhiteSpace(tax)) tax = "";

                                    if (!string.IsNullOrWhiteSpace(tax))
                                    {
                                        var supplementaryDutyPercent = decimal.Parse(tax);

                                        foreach (var generalLedgerTransaction2 in generalLedgerTransaction)
                                        {
                                            if (generalLedgerTransaction2.TaxCode != null)
                                            {
                                                var taxObject = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(generalLedgerTransaction2.TaxCode.Key);
                                                taxRate = taxObject.GetTaxRateMushak();
                                            }

                                            if (IsTaxInclusive == false)
                                            {
                                                var multiply = itemValue * supplementaryDutyPercent;
                                                itemOtherTaxAmount = multiply / percent;
                                                if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                                {
                                                    otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                                }
                                            }
                                            if (IsTaxInclusive == true)
                                            {
                                                var multiply = itemValue * supplementaryDutyPercent;
                                                itemOtherTaxAmount = multiply / percent;
                                                if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                                {
                                                    otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                                }
                                            }
                                        }
                                    }
                                }

                                // The duty is rounded to the base currency once, after the last
                                // recomputation in the loop.
                                itemOtherTaxAmount = baseCurrency.Round(itemOtherTaxAmount.GetValueOrDefault());
                                // Total tax is the TaxAmount of debit tax postings that have a
                                // TaxComponent, plus the tax on duty. E.g. 150 posted tax and 30
                                // tax on duty give 180.
                                itemTotalTax = generalLedgerTransaction.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent) && x.TaxAmount.HasValue && x.Debit.HasValue).Sum(x => x.TaxAmount.Value) + otherTax;
                                // A journal purchase row only adds stock, so the used quantity and
                                // value are zero.
                                itemUsedQty = 0;
                                itemUsedValue = "0";
                                transactionType = transactionType2.TransactionType;

                                // Opening and money fields go through ToNumberString, while
                                // itemQty uses plain ToString.
                                tuplelist.Add((transactionDate, openingQty.ToNumberString(), openingValue.ToNumberString(), challanNo, challanDate, customerName, customerAddress, customerBin, transactionDescription, itemQty.ToString(), itemValue.ToNumberString(), itemOtherTaxAmount.ToNumberString(), itemTotalTax.ToNumberString(), itemUsedQty.ToNumberString(), itemUsedValue, transactionType));
                            }
                        }
                    }
                }

                // Production orders add consumption rows only when their finished item is this
                // record's item.
                if (transactionType2.Transaction is ProductionOrder productionOrderInt)
                {
                    // Cost postings come from CalculateInventoryCostOfGoodsSold for the whole
                    // ledger, restricted to this production order. The finished-item test sits
                    // inside the predicate, so for any other item nothing passes.
                    GeneralLedgerTransaction[] withInventoryItem = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold().Where(x => x.Transaction == transactionType2.Transaction && productionOrderInt.FinishedInventoryItem.HasValue && productionOrderInt.FinishedInventoryItem.Value.ToString() == o.Item.Value.ToString()).ToArray();

                    // Cost of goods sold postings on the inventory-on-hand account are grouped by
                    // inventory item, giving one row per item.
                    foreach (var generalLedgerTransaction in withInventoryItem.Where(x => x.InventoryItem != null && x.IsCostOfGoodsSold && x.GeneralLedgerAccount.IsInventoryOnHand).GroupBy(x => x.InventoryItem))
                    {
                        // The production date supplies both dates, and all purchase-side columns
                        // are zero or blank.
                        transactionDate = productionOrderInt.Date.ToLocalShortDisplayString();
                        openingQty = 0;
                        openingValue = 0;
                        if (string.IsNullOrWhiteSpace(challanNo)) challanNo = "";
                        challanDate = productionOrderInt.Date.ToLocalShortDisplayString();
                        customerName = "";
                        customerAddress = "";
                        customerBin = "";
                        transactionDescription = "";
                        itemQty = 0;
                        itemValue = 0;
                        itemOtherTaxAmount = 0;
                        itemTotalTax = 0;
                        // The sums are negated, so postings of Qty -5 and BaseAmount -250 record a
                        // use of 5 and 250, the value rounded to the base currency.
                        itemUsedQty = generalLedgerTransaction.Sum(x => x.Qty.GetValueOrDefault()) * -1;
                        itemUsedValue = baseCurrency.Round(generalLedgerTransaction.Sum(x => x.BaseAmount) * -1).ToString();
                        transactionType = transactionType2.TransactionType;
                        tuplelist.Add((transactionDate, openingQty.ToNumberString(), openingValue.ToNumberString(), challanNo, challanDate, customerName, customerAddress, customerBin, transactionDescription, itemQty.ToString(), itemValue.ToNumberString(), itemOtherTaxAmount.ToNumberString(), itemTotalTax.ToNumberString(), itemUsedQty.ToNumberString(), itemUsedValue, transactionType));
                    }
                }

                // Payments, purchase invoices and expense claims add one purchase row for each
                // transaction line that touches this item.
                if (transactionType2.Transaction is Payment || transactionType2.Transaction is PurchaseInvoice || transactionType2.Transaction is ExpenseClaim)
                {
                    // Only the transaction's lines of this item go in its register.
                    foreach (var generalLedgerTransaction in accountNodeTransactions.GroupBy(x => x.TransactionLine).Where(x => x.Any(y => y.Item?.Key == o.Item)))
                    {
                        // These read the same item records as inventoryItem and nonInventoryItem
                        // above, using the same key.
                        InventoryItem inventoryItemInt = database.SingleOrDefault<InventoryItem>(o.Item.Value);
                        NonInventoryItem nonInventoryItemInt = database.SingleOrDefault<NonInventoryItem>(o.Item.Value);

                        // Dates and opening figures follow the same rules as in the journal path.
                        transactionDate = generalLedgerTransaction.Max(x => x.Date).ToLocalShortDisplayString();
                        openingQty = 0;
                        openingValue = 0;
                        if (string.IsNullOrWhiteSpace(challanNo)) challanNo = "";
                        challanDate = generalLedgerTransaction.Max(x => x.Date).ToLocalShortDisplayString();
                        // Name and address come from the first posting in the group, with the name
                        // falling back to its Contact. The BIN comes from the first posting whose
                        // supplier has the BIN field.
                        customerName = generalLedgerTransaction.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        customerAddress = generalLedgerTransaction.Select(x => x.Supplier?.Address).FirstOrDefault();
                        customerBin = generalLedgerTransaction.Where(x => x.Supplier?.CustomFields != null && x.Supplier.CustomFields.ContainsKey(supplierBinField)).Select(x => x.Supplier.CustomFields[supplierBinField]).FirstOrDefault();

                        if (string.IsNullOrWhiteSpace(customerName)) customerName = "";
                        if (string.IsNullOrWhiteSpace(customerAddress)) customerAddress = "";
                        if (string.IsNullOrWhiteSpace(customerBin)) customerBin = "";

                        foreach (var x in generalLedgerTransaction)
                        {
                            transactionDescription = generalLedgerTransaction.Key.GetDescriptionOrNull(transactionType2.Transaction);
                        }
                        if (generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).HasValue) itemQty = generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).Value;
                        if (!generalLedgerTransaction.Key.GetQty(transactionType2.Transaction).HasValue) itemQty = 0;

                        // Net value as in the journal path: non-tax postings plus tax postings
                        // without a TaxComponent.
                        itemValue = generalLedgerTransaction.Where(x => (!x.IsTaxTransaction || x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
                        itemOtherTaxAmount = 0;
                        // Duty and tax on duty follow the same rules as in the journal path; only
                        // the item records and the posting groups differ.
                        string tax = "";
                        decimal taxRate = 0;
                        decimal otherTax = 0;

                        if (inventoryItemInt != null)
                        {
                            if (inventoryItemInt.CustomFields != null)
                            {
                                foreach (var customField in inventoryItemInt.CustomFields)
                                {
                                    // The inventory item's duty percent uses the same fixed key as
                                    // in the journal path.
                                    if (customField.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                    {
                                        tax = customField.Value.ToString();

                                        if (!double.TryParse(tax, out _))
                                        {
                                            tax = "0";
                                        }
                                    }
                                }
                            }

                            if (string.IsNullOrWhiteSpace(tax)) tax = "";

                            if (!string.IsNullOrWhiteSpace(tax))
                            {
                                var supplementaryDutyPercent = decimal.Parse(tax);

                                foreach (var generalLedgerTransaction2 in generalLedgerTransaction)
                                {
                                    if (generalLedgerTransaction2.TaxCode != null)
                                    {
                                        var taxObject = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(generalLedgerTransaction2.TaxCode.Key);
                                        taxRate = taxObject.GetTaxRateMushak();
                                    }

                                    if (IsTaxInclusive == false)
                                    {
                                        var multiply = itemValue * supplementaryDutyPercent;
                                        itemOtherTaxAmount = multiply / percent;
                                        if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                        {
                                            otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                        }
                                    }
                                    if (IsTaxInclusive == true)
                                    {
                                        var multiply = itemValue * supplementaryDutyPercent;
                                        itemOtherTaxAmount = multiply / percent;
                                        if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                        {
                                            otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                        }
                                    }
                                }
                            }
                        }

                        if (nonInventoryItemInt != null)
                        {
                            if (nonInventoryItemInt.CustomFields != null)
                            {
                                foreach (var customField in nonInventoryItemInt.CustomFields)
                                {
                                    // The non-inventory item's duty percent uses the same key as
                                    // in the journal path.
                                    if (customField.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                    {
                                        tax = customField.Value.ToString();

                                        if (!double.TryParse(tax, out _))
                                        {
                                            tax = "0";
                                        }
                                    }
                                }
                            }

                            if (string.IsNullOrWhiteSpace(tax)) tax = "";

                            if (!string.IsNullOrWhiteSpace(tax))
                            {
                                var supplementaryDutyPercent = decimal.Parse(tax);

                                foreach (var generalLedgerTransaction2 in generalLedgerTransaction)
                                {
                                    if (generalLedgerTransaction2.TaxCode != null)
                                    {
                                        var taxObject = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(generalLedgerTransaction2.TaxCode.Key);
                                        taxRate = taxObject.GetTaxRateMushak();
                                    }

                                    if (IsTaxInclusive == false)
                                    {
                                        var multiply = itemValue * supplementaryDutyPercent;
                                        itemOtherTaxAmount = multiply / percent;
                                        if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                        {
                                            otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                        }
                                    }
                                    if (IsTaxInclusive == true)
                                    {
                                        var multiply = itemValue * supplementaryDutyPercent;
                                        itemOtherTaxAmount = multiply / percent;
                                        if (taxRate.ToString() != ("0.0") && taxRate != 0)
                                        {
                                            otherTax = baseCurrency.Round((decimal.Parse(itemOtherTaxAmount.ToString()) * taxRate) / percent);
                                        }
                                    }
                                }
                            }
                        }

                        // Rounded once after the loops, as in the journal path.
                        itemOtherTaxAmount = baseCurrency.Round(itemOtherTaxAmount.GetValueOrDefault());
                        // Unlike the journal path, total tax here sums the TransactionAmount of
                        // every tax posting with a TaxComponent, debit or not, and then adds the
                        // tax on duty.
                        itemTotalTax = generalLedgerTransaction.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount) + otherTax;
                        itemUsedQty = 0;
                        itemUsedValue = "0";
                        transactionType = transactionType2.TransactionType;

                        // Quantity and money formatting match the journal path's tuple.
                        tuplelist.Add((transactionDate, openingQty.ToNumberString(), openingValue.ToNumberString(), challanNo, challanDate, customerName, customerAddress, customerBin, transactionDescription, itemQty.ToString(), itemValue.ToNumberString(), itemOtherTaxAmount.ToNumberString(), itemTotalTax.ToNumberString(), itemUsedQty.ToNumberString(), itemUsedValue, transactionType));
                    }
                }
            }

            // row is both the worksheet row and the serial number written to column 1. The sheet
            // has no header row, so data starts at row 1.
            int row = 1;

            foreach (var item in tuplelist)
            {
                worksheet.Cell(row, 1).Value = row;
                worksheet.Cell(row, 2).Value = item.transactionDate;
                worksheet.Cell(row, 3).Value = item.openingQty;
                worksheet.Cell(row, 4).Value = item.openingValue;
                worksheet.Cell(row, 4).Style.NumberFormat.Format = mask;

                // From the second row on, opening quantity and value are formulas that point at
                // the previous row's closing columns S and T, so the balance runs down the sheet.
                if (row > 1)
                {
                    int previousRow = row - 1;
                    worksheet.Cell(row, 3).FormulaA1 = "=S" + previousRow;
                    worksheet.Cell(row, 4).FormulaA1 = "=T" + previousRow;
                    worksheet.Cell(row, 4).Style.NumberFormat.Format = mask;
                }

                worksheet.Cell(row, 5).Value = item.challanNo;
                worksheet.Cell(row, 6).Value = item.challanDate;
                worksheet.Cell(row, 7).Value = item.customerName;
                worksheet.Cell(row, 8).Value = item.customerAddress;
                worksheet.Cell(row, 9).Value = item.customerBin;
                worksheet.Cell(row, 10).Value = item.transactionDescription;
                worksheet.Cell(row, 11).Value = item.itemQty;
                worksheet.Cell(row, 12).Value = item.itemValue;
                worksheet.Cell(row, 12).Style.NumberFormat.Format = mask;
                worksheet.Cell(row, 13).Value = item.itemOtherTaxAmount;
                worksheet.Cell(row, 13).Style.NumberFormat.Format = mask;
                worksheet.Cell(row, 14).Value = item.itemTotalTax;
                worksheet.Cell(row, 14).Style.NumberFormat.Format = mask;
                // O and P hold opening plus received: quantity C+K and value D+L.
                worksheet.Cell(row, 15).FormulaA1 = "=(C" + row + "+K" + row + ")";
                worksheet.Cell(row, 16).FormulaA1 = "=(D" + row + "+L" + row + ")";
                worksheet.Cell(row, 16).Style.NumberFormat.Format = mask;
                worksheet.Cell(row, 17).Value = item.itemUsedQty;
                // itemUsedValue is held as text and parsed back to a decimal, so the cell is
                // numeric and both the mask and the T formulas can use it.
                worksheet.Cell(row, 18).Value = decimal.Parse(item.itemUsedValue);
                worksheet.Cell(row, 18).Style.NumberFormat.Format = mask;
                // S and T hold the closing balances: opening plus received minus used. E.g. C=10,
                // K=0 and Q=4 give S=6, which the next row takes as its opening quantity.
                worksheet.Cell(row, 19).FormulaA1 = "=C" + row + "+K" + row + "-Q" + row + "";
                worksheet.Cell(row, 20).FormulaA1 = "=D" + row + "+L" + row + "-R" + row + "";

                // The first row has no previous balance. For a production order, the closing
                // figures are its used figures Q and R alone; any other type starts from C+K and
                // D+L. E.g. a first-row purchase with K=10 gives S1=10.
                if (row == 1)
                {
                    worksheet.Cell(row, 19).FormulaA1 = "=Q" + row + "";

                    if (item.transactionType != "ProductionOrder")
                    {
                        worksheet.Cell(row, 19).FormulaA1 = "=C" + row + "+K" + row + "";
                    }

                    worksheet.Cell(row, 20).FormulaA1 = "=R" + row + "";

                    if (item.transactionType != "ProductionOrder")
                    {
                        worksheet.Cell(row, 20).FormulaA1 = "=D" + row + "+L" + row + "";
                    }
                }

                worksheet.Cell(row, 20).Style.NumberFormat.Format = mask;
                // Column 21 keeps the runtime class name, the same text compared against
                // "ProductionOrder" above.
                worksheet.Cell(row, 21).Value = item.transactionType;
                row++;
            }

            // The totals row is placed directly under the last data row.
            int sumrow = worksheet.LastRowUsed().RowNumber() + 1;

            // Totals are taken only for the opening, opening-plus-received and closing columns;
            // the other cells of this row stay empty and appear as empty cells in the HTML total
            // row.
            worksheet.Cell(sumrow, 3).FormulaA1 = "=SUM(C1:C" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 4).FormulaA1 = "=SUM(D1:D" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 4).Style.NumberFormat.Format = mask;
            worksheet.Cell(sumrow, 15).FormulaA1 = "=SUM(O1:O" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 16).FormulaA1 = "=SUM(P1:P" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 16).Style.NumberFormat.Format = mask;
            worksheet.Cell(sumrow, 19).FormulaA1 = "=SUM(S1:S" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 20).FormulaA1 = "=SUM(T1:T" + (sumrow - 1) + ")";
            worksheet.Cell(sumrow, 20).Style.NumberFormat.Format = mask;

            // Reading the formatted string makes ClosedXML evaluate each SUM and apply the mask
            // where one was set; the quantity totals in C, O and S have no mask.
            var totalOpeningQty = worksheet.Cell(sumrow, 3).GetFormattedString();
            var totalOpeningValue = worksheet.Cell(sumrow, 4).GetFormattedString();
            var totalQty = worksheet.Cell(sumrow, 15).GetFormattedString();
            var totalValue = worksheet.Cell(sumrow, 16).GetFormattedString();
            var totalClosingQty = worksheet.Cell(sumrow, 19).GetFormattedString();
            var totalClosingValue = worksheet.Cell(sumrow, 20).GetFormattedString();

            // With the mask, a total below 1 in magnitude comes out as ".5" or "-.5". Replacing
            // only the first dot gives "0.5" or "-0.5", and larger totals are left untouched.
            if (totalOpeningQty.StartsWith(".") || totalOpeningQty.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalOpeningQty, "0.", 1);
                totalOpeningQty = replaced;
            }

            if (totalOpeningValue.StartsWith(".") || totalOpeningValue.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalOpeningValue, "0.", 1);
                totalOpeningValue = replaced;
            }

            if (totalQty.StartsWith(".") || totalQty.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalQty, "0.", 1);
                totalQty = replaced;
            }

            if (totalValue.StartsWith(".") || totalValue.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalValue, "0.", 1);
                totalValue = replaced;
            }

            if (totalClosingQty.StartsWith(".") || totalClosingQty.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalClosingQty, "0.", 1);
                totalClosingQty = replaced;
            }

            // The same leading-zero rewrite is applied to each of the six totals.
            if (totalClosingValue.StartsWith(".") || totalClosingValue.StartsWith("-."))
            {
                var regex = new Regex(Regex.Escape("."));
                var replaced = regex.Replace(totalClosingValue, "0.", 1);
                totalClosingValue = replaced;
            }

            // A new GUID names the file, so concurrent renders each write their own workbook under
            // the LanlaToWebdotNet temp folder.
            Guid uuid = Guid.NewGuid();
            string tempFolderPath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");

            // The folder is created on first use and reused afterwards.
            if (!Directory.Exists(tempFolderPath))
            {
                Directory.CreateDirectory(tempFolderPath);
            }

            string filePath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", $"{uuid}.xlsx");
            // The workbook must be saved before the rewrite pass below, which reopens it from this
            // path.
            workbook.SaveAs(filePath);

            if (transactionTypes != null && transactionTypes.Any())
            {
                // Fix dots at beginning for decimal values
                XLWorkbook workbook3 = new XLWorkbook(filePath);
                IXLWorksheet worksheet3 = workbook3.Worksheet(1);

                // The rewrite pass walks every used cell of the first sheet.
                int lastRow3 = worksheet3.LastRowUsed().RowNumber();
                int lastColumn3 = worksheet3.LastColumnUsed().ColumnNumber();

                for (int row3 = 1; row3 <= lastRow3; row3++)
                {
                    for (int col3 = 1; col3 <= lastColumn3; col3++)
                    {
                        var cellValue = worksheet3.Cell(row3, col3).GetFormattedString();
                        // Only text that parses as a number is touched, so ".50" qualifies, but a
                        // description that starts with a dot and contains letters does not.
                        bool parsed = double.TryParse(cellValue, out double numeric);

                        if ((cellValue.StartsWith(".") || cellValue.StartsWith("-.")) && parsed)
                        {
                            var regex = new Regex(Regex.Escape("."));
                            var replaced = regex.Replace(cellValue, "0.", 1);

                            // The totals row, already handled through the total strings, is left
                            // as it is, and so are columns 3, 11, 15, 17 and 19, which hold
                            // quantities. Any other matching cell is replaced by the rewritten
                            // text, e.g. "0.50", and given the mask again.
                            if ((worksheet3.LastRowUsed().RowNumber() != row3) && (col3 != 3 && col3 != 11 && col3 != 15 && col3 != 17 && col3 != 19))
                            {
                                worksheet3.Cell(row3, col3).Value = replaced;
                                worksheet3.Cell(row3, col3).Style.NumberFormat.Format = mask;
                            }
                        }
                    }
                }
                // Saving over the same path makes the rewritten cells part of the file that is
                // read next.
                workbook3.SaveAs(filePath);
            }

            // The workbook is opened once more to read the cell text that becomes the HTML.
            XLWorkbook workbook2 = new XLWorkbook(filePath);
            IXLWorksheet worksheet2 = workbook2.Worksheet(1);

            // Every data row has a serial number in column 1 and the totals row follows directly
            // after, so the count of used rows equals the last row number and the loop reaches the
            // totals row.
            int rows = worksheet2.RowsUsed(XLCellsUsedOptions.AllContents).Count();

            for (int row4 = 1; row4 <= rows; row4++)
            {
                // For data rows, each of the 21 cells is HTML-encoded from its formatted text;
                // column 1 is centred and columns 5–9 are left-aligned.
                if (worksheet2.LastRowUsed().RowNumber() != row4)
                {
                    string html = $"<tr> <td class=\"tg-0lax\" style=\"text-align: center;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 1).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 2).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 3).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 4).GetFormattedString())}</td> <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 5).GetFormattedString())}</td> <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 6).GetFormattedString())}</td> <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 7).GetFormattedString())}</td> <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 8).GetFormattedString())}</td> <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 9).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 10).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 11).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 12).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 13).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 14).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 15).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 16).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 17).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 18).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 19).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 20).GetFormattedString())}</td> <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 21).GetFormattedString())}</td> </tr>";
                    list.Add(html);
                }
                // In the totals row, the first two columns merge into a "Total :" label, and the
                // six total columns use the strings computed before saving rather than the cells.
                if (worksheet2.LastRowUsed().RowNumber() == row4)
                {
                    string html = $"<tr> <td class=\"tg-6ic8\" colspan=\"2\">Total :</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalOpeningQty}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalOpeningValue}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 5).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 6).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 7).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 8).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 9).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 10).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 11).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 12).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 13).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 14).GetFormattedString())}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalQty}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalValue}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 17).GetFormattedString())}</td> <td class=\"tg-fymr\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(row4, 18).GetFormattedString())}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalClosingQty}</td> <td class=\"tg-fymr\" style=\"text-align: end;\">{totalClosingValue}</td> <td class=\"tg-fymr\"></td> </tr>";
                    list.Add(html);
                }
            }

            // The temporary workbook is removed once all rows are read; list now holds one HTML
            // row per sheet row.
            if (File.Exists(filePath)) File.Delete(filePath);

            string modifiedTemplate = "";

            // The English template is the default; the Bengali one is chosen only when the current
            // language code is "bn".
            var templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.1_en.html");
            if (Languages.GetLanguage() == "bn")
            {
                templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.1_bn.html");
            }

            // With no template file, modifiedTemplate stays empty and only the print script is
            // written.
            if (File.Exists(templatePath))
            {
                // The template is a string.Format pattern: {0} company name, {1} address, {2} the
                // company custom field value, {3} item name, {4} the joined table rows. Any
                // literal brace in the template must be doubled, or Format throws a
                // FormatException.
                var template = File.ReadAllText(templatePath);

                // The names and cells are HTML-encoded, as Mushak61View.cs (the repeat left out) writes them.
                modifiedTemplate = string.Format(template, System.Net.WebUtility.HtmlEncode(CompanyName), System.Net.WebUtility.HtmlEncode(CompanyAddress), System.Net.WebUtility.HtmlEncode(CompanyBin), System.Net.WebUtility.HtmlEncode(itemName), string.Join("", list));

                // Script blocks are removed from the filled template. The match is non-greedy, so
                // each script element is removed on its own, and the method's own script is
                // appended afterwards.
                Regex scriptRegex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
                modifiedTemplate = scriptRegex.Replace(modifiedTemplate, "");
            }

            // The template and the script are written inside a div with class mushakPrint, opened
            // through this.Div.
            using (HttpFramework.Html.Div div3 = this.Div(classes: "mushakPrint", styles: "padding: 30px;width: 0px;"))
            {
                // The script swaps each table-cell button labelled with either print caption for a
                // button that shows Strings.PrintMushak and calls printDivMushak. That function
                // joins the inner HTML of every .htmlTemplateMushak_6_1 element, adding a page
                // break after each one, writes the result into a new window and prints it.
                Write(modifiedTemplate); Write
                ("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_1')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
