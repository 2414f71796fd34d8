/*
 * Builds a per-item register for one stored Mushak621 record, which holds a date range and an
 * item, and writes it into the page as HTML. InnerGet3 first gathers the business header, the date
 * and number formats, and the general ledger entries for the item within the range. It then fills
 * a ClosedXML worksheet with one row per transaction line, using values and A1 formulas for the
 * opening, inward, closing, outward, duty, tax and final balance columns. The workbook goes
 * through a temporary .xlsx file: it is saved, reloaded to rewrite leading-dot numbers, and
 * reloaded again so its formatted cell text can become table rows. Those rows and the header
 * fields fill a language-specific HTML template, which is written out followed by a script that
 * adds a print button.
 */
using ClosedXML.Excel;
using HttpFramework;
using HttpFramework.Html;
using Microsoft.AspNetCore.Http;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak621s {
    /// <summary>
    /// Protobuf-contract view over a Mushak621 record chosen by the inherited FileID and Key; it
    /// declares no fields, so all state comes from those keys and the database they select.
    /// </summary>
    [ProtoContractAttribute]
    internal sealed class Mushak621View : NakedView<Mushak621> {
        /// <summary>
        /// The title is the record's FromDate in local short display form, or null when no
        /// Mushak621 exists under Key in this file.
        /// </summary>
        internal override String GetTitle() {
            Mushak621 mushak621 = ApplicationData.Get(FileID).SingleOrDefault<Mushak621>(Key);
            if (mushak621 == null) {
                return null;
            }
            return mushak621.FromDate.ToLocalShortDisplayString();
        }

        /// <summary>
        /// The edit form gets the same file and key, so editing changes the very record this view
        /// renders.
        /// </summary>
        protected override Form GetEditHandler() => new Mushak621Form { FileID = FileID, Key = Key };

        /// <summary>
        /// Renders the register for record o; the name argument is not read. Nothing is written
        /// when o or its Item is missing, when no qualifying ledger entries fall in the range, or
        /// when none of those entries belong to the item.
        /// </summary>
        protected override void InnerGet3(Mushak621 o, String name) {


            // Item.Value is used both as the lookup key for the item name and as the per-row
            // filter, so it must be present before any database work starts.
            if (o == null || o.Item == null) { return; }

            // Business details supply the shop name, the address and the bin custom field for the
            // template header.
            Model.BusinessDetails businessDetails = ApplicationData.Get(FileID).Single<Model.BusinessDetails>();
            string shopName = businessDetails.Name;
            // A blank or whitespace-only business name falls back to the file identifier for the
            // header.
            if (string.IsNullOrWhiteSpace(shopName)) 
            {
                shopName = FileID;
            }
    
            // bin stays empty unless a custom field matches the fixed key below, including when
            // CustomFields is null.
            string bin = "";
            if (businessDetails.CustomFields != null)
            {
                foreach(KeyValuePair<Guid, String> customField in businessDetails.CustomFields)
                {
                    // Keys are compared as text against one fixed custom-field key; if several
                    // entries matched, the last one visited would win.
                    if (customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                         bin = customField.Value.ToString();
                    }
                }
            }

            // A null or blank address becomes "" before it is encoded and placed into the
            // template.
            string address = businessDetails.Address;
            if (string.IsNullOrWhiteSpace(address))
            {
                address = "";
            }

            //find Base currency
            Database db = ApplicationData.Get(FileID);
            // The base currency's decimal places set how many digits follow the separator in the
            // number pattern built below.
            BaseCurrency BaseCurrency = ApplicationData.Get(FileID).Single<TwoAccountsWebdotNet.Model.BaseCurrency>();
            string decimalPlaces = BaseCurrency.DecimalPlaces.ToString();
            Mushak63[] mushak63 = ApplicationData.Get(FileID).OfType<Mushak63>().ToArray();

            // date & number format
            DateAndNumberFormat dateAndNumberFormat = db.Single<DateAndNumberFormat>();
            // Fallback pattern used for every date cell when the file has no date format stored.
            string dateFormat = "yyyy-MM-dd";
            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.DateFormat))
            {
                dateFormat = dateAndNumberFormat.DateFormat;
            }
            // Stays empty when no number format is stored, so numeric cells are then given an
            // empty format string.
            string numberFormatString = "";
            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                // The stored number format is base64 text holding protobuf-serialized parts; only
                // the group separator and group sizes are taken from it.
                using(var ms = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    DateAndNumberFormat.NumberFormatParts nfp = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);
                    NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(BaseCurrency.DecimalPlaces);
                    // The decimal separator is fixed to "." whatever the stored parts say; later
                    // steps patch values that display as ".84" by prefixing the first dot with 0.
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    numberFormatInfo.NumberGroupSeparator = nfp.GroupSeparator;
                    numberFormatInfo.NumberGroupSizes = nfp.GroupSizes;
                    // Formats a sample number with the file's grouping and replaces digits 1–9
                    // with # while zeros stay, producing an Excel pattern. Example: separator ","
                    // with sizes {3} and 2 decimals gives "123,456,789.00", which becomes
                    // "###,###,###.00"; sizes {3,2} give "12,34,56,789.00", which becomes
                    // "##,##,##,###.00". The trailing zeros force that many decimals to show.
                    numberFormatString = Regex.Replace(123456789.0.ToString("N", numberFormatInfo), @"[1-9]", @"#");
                }
            }

            // get item name 
            string item = "";  
            // The same key is tried as an inventory item, a non-inventory item and a kit; the
            // first that exists supplies NameWithCode, and item ends null if none does.
            InventoryItem inventoryItem = db.SingleOrDefault<InventoryItem>(o.Item.Value);
            NonInventoryItem nonInventoryItem = db.SingleOrDefault<NonInventoryItem>(o.Item.Value);
            InventoryKit inventoryKit = db.SingleOrDefault<InventoryKit>(o.Item.Value);
            item = inventoryItem?.NameWithCode ?? nonInventoryItem?.NameWithCode ?? inventoryKit?.NameWithCode;

            //get general ledger transactions of the period
            GeneralLedgerTransaction[] generalLedgerTransactions = new TwoAccountsWebdotNet.Query.GeneralLedger.GeneralLedger(FileID).Where(x =>
            x.TransactionLine != null
            && (x.Transaction is SalesInvoice
                || x.Transaction is TwoAccountsWebdotNet.Model.Receipt
                || x.Transaction is TwoAccountsWebdotNet.Model.JournalEntry
                || x.Transaction is TwoAccountsWebdotNet.Model.PurchaseInvoice
                || x.Transaction is TwoAccountsWebdotNet.Model.Payment
                || x.Transaction is TwoAccountsWebdotNet.Model.ExpenseClaim)
            && (x.InventoryItem != null || x.NonInventoryItem != null || x.InventoryKit != null)
            && x.Date >= o.FromDate && x.Date <= o.ToDate).OrderBy(x => x.Date).ToArray();
            // The query above keeps ledger entries that have a transaction line, come from one of
            // six transaction types, carry an inventory item, non-inventory item or kit, and fall
            // within FromDate..ToDate inclusive. They are sorted by date so the rows and their
            // running balance follow date order. With no entries the view writes nothing.
            if (generalLedgerTransactions == null || !generalLedgerTransactions.Any())
            {
                return;
            }

            // The workbook is only an intermediate step: its formulas compute running balances and
            // totals, and its displayed text becomes the HTML rows.
            XLWorkbook workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("TwoAccountsWeb");

            // row serves as both the sheet row and the serial number in column A. It starts at 1
            // with no header row, so the first data row keeps the literal zero openings.
            int row = 1;
            // Entries are narrowed to the record's item, with keys compared as text, and grouped
            // by transaction line. Each row therefore covers a line's main entry together with any
            // tax entries posted for it. The date filter repeats the query's range.
            foreach (var group in generalLedgerTransactions.Where(x=> x.Item.Key.ToString() == o.Item.Value.ToString() && x.Date >= o.FromDate && x.Date <= o.ToDate).GroupBy(x=> x.TransactionLine)) {

                // The runtime class name of the first entry's transaction decides which columns
                // get filled; every string comparison below depends on these exact class names.
                string transactionType = group.Select(x => x.Transaction?.GetType().Name).FirstOrDefault();

                // Sl_No
                worksheet.Cell(row, 1).Value = row.ToString();

                //Transaction date
                worksheet.Cell(row, 2).Value = group.Select(x => x.Date == DateTime.MinValue ? (DateTime?)null : x.Date).FirstOrDefault();
                //As per No
                worksheet.Cell(row, 2).Style.DateFormat.Format = dateFormat;

                //Quantity(Opening)
                worksheet.Cell(row, 3).Value = 0.00m;

                //Amount(Opening)
                worksheet.Cell(row, 4).Value = 0.00m;
                //As per No
                worksheet.Cell(row, 4).Style.NumberFormat.Format = numberFormatString;

                // From the second row on, opening quantity and amount become formulas that read
                // the previous row's final balance in columns X and Y, chaining a running balance
                // down the sheet.
                if (row > 1)
                {
                    int previousRow = row - 1;
                    // Example: on row 3, C3 becomes =X2 and D3 becomes =Y2, so a row 2 that closed
                    // at 7 units worth 700 makes row 3 open at 7 and 700.
                    worksheet.Cell(row, 3).FormulaA1 = "=" + "X" + previousRow.ToString();
                    worksheet.Cell(row, 4).FormulaA1 = "=" + "Y" + previousRow.ToString();
                    // The pattern is applied again because the formula replaces the literal
                    // written above.
                    worksheet.Cell(row, 4).Style.NumberFormat.Format = numberFormatString;
                }

                //Quantity(In) & Amount(In)
                if (transactionType == "PurchaseInvoice" || transactionType == "Payment" || transactionType == "ExpenseClaim")
                {
                    //QuantityIn
                    worksheet.Cell(row, 5).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Qty == null ? (decimal?)null : x.Qty).FirstOrDefault();
                    //AmountIn
                    worksheet.Cell(row, 6).Value = group.Sum(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)) ? x.TransactionAmount : 0);
                    //As per No
                    worksheet.Cell(row, 6).Style.NumberFormat.Format = numberFormatString;
                }
                // A journal entry fills the inward columns only when its ledger lines sum to
                // exactly zero and it is marked as an input for tax purposes.
                if (transactionType == "JournalEntry")
                {
                    // The key of the first entry's transaction is turned into text and parsed back
                    // into a Guid so the transaction can be reloaded from the database.
                    Guid transactionKey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                    TwoAccountsWebdotNet.Model.Transaction transaction = db.SingleOrDefault<Transaction>(transactionKey);
                    if (transaction is JournalEntry)
                    {
                        // Sums TransactionAmount over every ledger entry of this journal that has
                        // a transaction line; the columns below are written only when the total is
                        // zero.
                        decimal transactionAmount = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey).GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                        if (transactionAmount == 0)
                        {
                            JournalEntry transactionJournalEntry = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey);
                            // For an input journal entry only debit entries count: the quantity
                            // comes from the first debit entry and the amount is the first debit
                            // value rather than a sum. Both are taken from non-tax entries or from
                            // tax entries with a blank component.
                            if (transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Input)
                            {
                                worksheet.Cell(row, 5).Value = group.Where(x => x.Debit.HasValue && (!x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))).Select(x => x.Qty == null ? (decimal?)null : x.Qty).FirstOrDefault();
                                worksheet.Cell(row, 6).Value = group.Where(x => x.Debit.HasValue && (!x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))).Select(x => x.Debit != null ? x.Debit : (decimal?)null).FirstOrDefault();
                                //As per No
                                worksheet.Cell(row, 6).Style.NumberFormat.Format = numberFormatString;
                            }
                        }
                    }
                }

                //ClosingQuantity
                worksheet.Cell(row, 7).FormulaA1 = "=" + "(C" + row + "+" + "E" + row + ")";
                //ClosingAmount
                worksheet.Cell(row, 8).FormulaA1 = "=" + "(D" + row + "+" + "F" + row + ")";
                //As per No
                worksheet.Cell(row, 8).Style.NumberFormat.Format = numberFormatString;

                //Tradename
                if(transactionType == "PurchaseInvoice" || transactionType == "Payment" || transactionType == "ExpenseClaim" || transactionType == "JournalEntry")
                {
                    {
                        // Supplier columns default to the first entry's supplier code and name, or
                        // its contact text, plus the supplier address and a fixed supplier custom
                        // field. Journal entries start from these defaults too.
                        worksheet.Cell(row, 9).Value = group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        worksheet.Cell(row, 10).Value = group.Select(x => x.Supplier?.Address).FirstOrDefault();
                        // Only entries whose supplier has that custom-field key contribute; with
                        // none, the cell receives null.
                        worksheet.Cell(row, 11).Value = group.Where(x => x.Supplier?.CustomFields != null && x.Supplier.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).Select(x => x.Supplier.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                        //the supplier on the journal entry lines takes priority over the transaction's party
                        Guid transactionKey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                        TwoAccountsWebdotNet.Model.Transaction transaction = db.SingleOrDefault<Transaction>(transactionKey);
                        // For a zero-sum input journal entry the supplier columns are rewritten
                        // from the first journal line whose payable supplier resolves in the
                        // database. Each falls back to the defaults above, and column K ends as ""
                        // when neither source has the field.
                        if (transaction is JournalEntry)
                        {
                            decimal transactionAmount = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey).GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                            if (transactionAmount == 0)
                            {
                                JournalEntry transactionJournalEntry = db.SingleOrDefault<JournalEntry>(transactionKey);
                                if (transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Input)
                                {
                                    //Field9
                                    worksheet.Cell(row, 9).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => db.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.GetCodeAndName() ??
                                                                   group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();

                                    //Field10
                                    worksheet.Cell(row, 10).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => db.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.Address ??
                                                                   group.Select(x => x.Supplier?.Address).FirstOrDefault();

                                    //Field11
                                    worksheet.Cell(row, 11).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => db.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.CustomFields?.GetValueOrDefault(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")) ??
                                                                   group.Select(x => x.Supplier?.CustomFields?.GetValueOrDefault(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).FirstOrDefault() ?? "";
                                }
                            }
                        }
                    }
                    //Mushak63No
                    Guid transactionkey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                    TwoAccountsWebdotNet.Model.Transaction transaction2 = db.SingleOrDefault<Transaction>(transactionkey);
                    // Reference and date are written for every inward-type row except a zero-sum
                    // journal entry that is not an input. A journal entry with a non-zero sum
                    // keeps true here and also gets the outward reference columns further down.
                    bool writeReference = true;
                    if (transaction2 is JournalEntry)
                    {
                        decimal transactionAmount = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionkey).GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                        if (transactionAmount == 0)
                        {
                            JournalEntry transactionJournalEntry = db.SingleOrDefault<JournalEntry>(transactionkey);
                            writeReference = transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Input;
                        }
                    }
                    // Column L takes the transaction's reference and column M its date, both from
                    // the first non-tax entry; a DateTime.MinValue date is written as null.
                    if (writeReference)
                    {
                        //Field12
                        worksheet.Cell(row, 12).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Transaction?.GetReference()).FirstOrDefault();
                        //Field13
                        worksheet.Cell(row, 13).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == DateTime.MinValue ? (DateTime?)null : x.Date).FirstOrDefault();
                        //As per No
                        worksheet.Cell(row, 13).Style.DateFormat.Format = dateFormat;
                    }
                }
                //Adding description(Field14) if transactionType = "SalesInvoice" || "Receipt"
                if(transactionType == "SalesInvoice" || transactionType == "Receipt")
                {
                    //Description
                    worksheet.Cell(row, 14).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Description).FirstOrDefault();
                }

                //Field15,Field16,Field17,Field18
                if(transactionType == "SalesInvoice" || transactionType == "Receipt")
                {
                    //Quantity(Out)
                    worksheet.Cell(row, 15).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Qty == null ? (decimal?)null : x.Qty * (-1)).FirstOrDefault();
                    //Amount(Out)
                    worksheet.Cell(row, 16).Value = group.Sum(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)) ? x.TransactionAmount : (decimal?)null) * (-1);
                    //As per No
                    worksheet.Cell(row, 16).Style.NumberFormat.Format = numberFormatString;

                    //Field18
                    var supplementaryDutyPercent = group.Where(x => x.InventoryItem?.CustomFields != null && x.InventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))).Select(x => x.InventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")]).FirstOrDefault();

                    // if the value inside supplementaryDutyPercent is not a number it will auto assaign with value "0"
                    double parseToCheckDigit;
                    // The duty percent comes from a fixed custom field on the first entry's
                    // inventory item that carries it. TryParse also fails for null, so rows
                    // without the field, including non-inventory items and kits, use "0". The
                    // outward quantity and amount just above are negated ledger values, so a sales
                    // line posted at -500 shows 500 in column P.
                    bool isDigit = double.TryParse(supplementaryDutyPercent, out parseToCheckDigit);
                    if (!isDigit)
                    {
                        supplementaryDutyPercent = "0";
                    }

                    //to GenarateTaxCode
                    String taxRate = group.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();
                    // The rate placed into the formulas comes from GetTaxRateMushak on the first
                    // tax entry's tax code and replaces the Rate text assigned just before. With
                    // no tax entry or no code it is "0".
                    var taxcodeView= group.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode).FirstOrDefault();
                    taxRate = taxcodeView?.GetTaxRateMushak().ToString() ?? "0";

                    //get sales invoice tax include/exclude value
                    bool sales_invoice_isTaxIncluded = false;
                    // For a sales invoice the flag is read from the invoice that posted the line,
                    // reached through the first non-tax entry's SalesInvoiceAsTransaction.
                    if (transactionType == "SalesInvoice")
                    {
                        // The invoice a line was posted by is SalesInvoiceAsTransaction (SalesInvoice is the invoice a receivable is allocated to, null here).
                        sales_invoice_isTaxIncluded = group.Where(x => !x.IsTaxTransaction).Select(x => x.SalesInvoiceAsTransaction.AmountsIncludeTax).FirstOrDefault();
                    }
                    if(transactionType == "Receipt")
                    {
                        // For a receipt the flag is read from AmountsAreTaxExclusive.
                        sales_invoice_isTaxIncluded = group.Where(x => !x.IsTaxTransaction).Select(x => x.Receipt.AmountsAreTaxExclusive).FirstOrDefault();
                    }
                    // Any true value is reset for a receipt, so every receipt ends with false and
                    // takes the first formula branch.
                    if (transactionType == "Receipt" && sales_invoice_isTaxIncluded)
                    {
                        sales_invoice_isTaxIncluded = false;
                    }


                    // Column Q is P × duty / 100 and column R is (P + Q) × rate / 100. Example: P
                    // = 1,000, duty "10" and rate 15 give Q = 100 and R = (1,000 + 100) × 15 / 100
                    // = 165. The percent and rate strings are pasted into the formula text exactly
                    // as they stand.
                    if (!sales_invoice_isTaxIncluded)
                    {
                        //Formula for exclusivetax
                        worksheet.Cell(row, 17).FormulaA1 = "=" + "(P" + row + "*" + supplementaryDutyPercent + ")/100";
                        worksheet.Cell(row, 17).Style.NumberFormat.Format = numberFormatString;

                        worksheet.Cell(row, 18).FormulaA1 = "=" + "(P" + row + "+" + "Q" + row + ")" + "*" + taxRate + "/100";
                        worksheet.Cell(row, 18).Style.NumberFormat.Format = numberFormatString;
                    }
                    // Tax-inclusive invoices use Q = (P × duty)/(100) and R = ((P + Q) ×
                    // rate)/(100); with P = 1,000, duty 10 and rate 15 this also yields 100 and
                    // 165.
                    if (sales_invoice_isTaxIncluded)
                    {
                        //Formula for inclusivetax
                        worksheet.Cell(row, 17).FormulaA1 = "=" + "(P" + row + "*" + supplementaryDutyPercent + ")/(100)";
                        worksheet.Cell(row, 17).Style.NumberFormat.Format = numberFormatString;

                        worksheet.Cell(row, 18).FormulaA1 = "=" + "((P" + row + "+" + "Q" + row + ")" + "*" + taxRate + ")" + "/" + "(" + 100 + ")" + "";
                        worksheet.Cell(row, 18).Style.NumberFormat.Format = numberFormatString;
                    }
                }

                //Field14 to Field18 for output journal entries
                if (transactionType == "JournalEntry")
                {
                    // Output journal entries fill the outward columns after the same zero-sum
                    // test. The quantity is negated, but the amount is the first credit value
                    // taken as it is, from non-tax entries or tax entries with a blank component.
                    Guid transactionKey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                    TwoAccountsWebdotNet.Model.Transaction transaction = db.SingleOrDefault<Transaction>(transactionKey);
                    if (transaction is JournalEntry)
                    {
                        // The sum is taken from the already loaded transaction, using the same
                        // zero-total test as the other journal checks.
                        decimal transactionAmount = transaction.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                        if (transactionAmount == 0)
                        {
                            JournalEntry transactionJournalEntry = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey);
                            if (transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Output)
                            {
                                //Description
                                worksheet.Cell(row, 14).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Description).FirstOrDefault();
                                //Quantity(Out)
                                worksheet.Cell(row, 15).Value = group.Where(x => !x.IsTaxTransaction && x.Credit.HasValue && (!x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))).Select(x => x.Qty == null ? (decimal?)null : x.Qty * (-1)).FirstOrDefault();
                                //Amount(Out)
                                worksheet.Cell(row, 16).Value = group.Where(x => x.Credit.HasValue && (!x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))).Select(x => x.Credit != null ? x.Credit : (decimal?)null).FirstOrDefault();
                                //As per No
                                worksheet.Cell(row, 16).Style.NumberFormat.Format = numberFormatString;

                                // Duty percent and rate follow the sales rules: a missing or
                                // non-numeric field gives "0", and a missing tax code gives rate
                                // "0".
                                var journalSupplementaryDutyPercent = group.Where(x => x.InventoryItem?.CustomFields != null && x.InventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))).Select(x => x.InventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")]).FirstOrDefault();
                                double parseJournalTaxCode;
                                if (!double.TryParse(journalSupplementaryDutyPercent, out parseJournalTaxCode))
                                {
                                    journalSupplementaryDutyPercent = "0";
                                }

                                var journalTaxCode = group.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode).FirstOrDefault();
                                string journalTaxRate = journalTaxCode?.GetTaxRateMushak().ToString() ?? "0";

                                //Formula for inclusivetax
                                worksheet.Cell(row, 17).FormulaA1 = "=" + "(P" + row + "*" + journalSupplementaryDutyPercent + ")/(100)";
                                worksheet.Cell(row, 17).Style.NumberFormat.Format = numberFormatString;

                                // Journal entries always get the inclusive-form formulas; for
                                // example, P = 200, duty 0 and rate 15 give Q = 0 and R = 30.
                                worksheet.Cell(row, 18).FormulaA1 = "=" + "((P" + row + "+" + "Q" + row + ")" + "*" + journalTaxRate + ")" + "/" + "(" + 100 + ")";
                                worksheet.Cell(row, 18).Style.NumberFormat.Format = numberFormatString;
                            }
                        }
                    }
                }

                //Field19,Field20,Field21
                if(transactionType == "SalesInvoice" || transactionType == "Receipt" || transactionType == "JournalEntry")
                {
                    {
                        // Customer columns default to the first entry's customer code and name, or
                        // its contact text, plus the billing address and a fixed customer custom
                        // field. Purchase-type rows never reach this block.
                        worksheet.Cell(row, 19).Value = group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        worksheet.Cell(row, 20).Value = group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                        worksheet.Cell(row, 21).Value = group.Where(x => x.Customer?.CustomFields != null && x.Customer.CustomFields.ContainsKey(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).Select(x => x.Customer.CustomFields[new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")]).FirstOrDefault();

                        //the customer on the journal entry lines takes priority over the transaction's party
                        Guid transactionKey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                        TwoAccountsWebdotNet.Model.Transaction transaction = db.SingleOrDefault<Transaction>(transactionKey);
                        // For a zero-sum output journal entry these columns are rewritten from the
                        // first line whose receivable customer resolves. Each falls back to the
                        // defaults, and column U ends as "" when neither source has the field.
                        if (transaction is JournalEntry)
                        {
                            decimal transactionAmount = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey).GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                            if (transactionAmount == 0)
                            {
                                JournalEntry transactionJournalEntry = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionKey);
                                if (transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Output)
                                {
                                    //Field19
                                    worksheet.Cell(row, 19).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => db.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.GetCodeAndName() ??
                                                                   group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();

                                    //Field20
                                    worksheet.Cell(row, 20).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => db.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.BillingAddress ??
                                                                    group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();

                                    //Field21
                                    worksheet.Cell(row, 21).Value = transactionJournalEntry.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => db.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")) ??
                                                                    group.Select(x => x.Customer?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).FirstOrDefault() ?? "";
                                }
                            }
                        }
                    }
                }
                // Outward reference and date in columns V and W mirror the inward rule: they are
                // skipped only for a zero-sum journal entry that is not marked as output.
                if(transactionType == "SalesInvoice" || transactionType == "Receipt" || transactionType == "JournalEntry")
                {
                    //field22,field23
                    Guid transactionkey = new Guid(group.Select(x => x.Transaction?.Key).FirstOrDefault().ToString());
                    TwoAccountsWebdotNet.Model.Transaction transaction2 = db.SingleOrDefault<Transaction>(transactionkey);
                    bool writeReference = true;
                    if (transaction2 is JournalEntry)
                    {
                        decimal transactionAmount = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionkey).GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount);
                        if (transactionAmount == 0)
                        {
                            JournalEntry transactionJournalEntry = ApplicationData.Get(FileID).SingleOrDefault<JournalEntry>(transactionkey);
                            writeReference = transactionJournalEntry.ForTaxPurposesThisIs == TwoAccountsWebdotNet.Model.Enums.TaxTransactionType.Output;
                        }
                    }
                    if (writeReference)
                    {
                        //Field22
                        worksheet.Cell(row, 22).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Transaction?.GetReference()).FirstOrDefault();
                        //Field23
                        worksheet.Cell(row, 23).Value = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == DateTime.MinValue ? (DateTime?)null : x.Date).FirstOrDefault();
                        //As per No
                        worksheet.Cell(row, 23).Style.DateFormat.Format = dateFormat;
                    }
                }

                //Field24
                worksheet.Cell(row, 24).FormulaA1 = "=" + "C" + row + "+" + "E" + row + "-" + "O" + row;
                //Field25
                worksheet.Cell(row, 25).FormulaA1 = "=" + "D" + row + "+" + "F" + row + "-" + "P" + row;
                //As per No
                worksheet.Cell(row, 25).Style.NumberFormat.Format = numberFormatString;

                //Field26
                worksheet.Cell(row, 26).Value = transactionType;

                // Columns G and H hold the balance before outflow (C + E, D + F), and X and Y hold
                // the final balance (C + E − O, D + F − P). Example: an opening of 7 units with 3
                // in and 2 out gives X = 8, which the next row's C reads. Column Z holds the type
                // name.
                row++;
            }
            // With no register row for the item the view renders nothing, as for an empty ledger.
            if (row == 1)
            {
                return;
            }
            //Total
            int totalsRow = worksheet.LastRowUsed().RowNumber() + 1;
            // The totals row sits just below the last used row, which after the loop equals row.
            // For example, five data rows put the totals on row 6 with =SUM(O1:O5). Only columns O
            // to R are totalled.
            worksheet.Cell(totalsRow, 15).FormulaA1 = "=" + "SUM" + "(" + "O1" + ":" + "O" + (totalsRow - 1) + ")";
            worksheet.Cell(totalsRow, 16).FormulaA1 = "=" + "SUM" + "(" + "P1" + ":" + "P" + (totalsRow - 1) + ")";
            // Amount, duty and tax totals share the row pattern; the quantity total in O gets no
            // pattern and shows the default format.
            worksheet.Cell(totalsRow, 16).Style.NumberFormat.Format = numberFormatString;
            worksheet.Cell(totalsRow, 17).FormulaA1 = "=" + "SUM" + "(" + "Q1" + ":" + "Q" + (totalsRow - 1) + ")";
            worksheet.Cell(totalsRow, 17).Style.NumberFormat.Format = numberFormatString;
            worksheet.Cell(totalsRow, 18).FormulaA1 = "=" + "SUM" + "(" + "R1" + ":" + "R" + (totalsRow - 1) + ")";
            worksheet.Cell(totalsRow, 18).Style.NumberFormat.Format = numberFormatString;

            // GetFormattedString evaluates the SUM formulas through ClosedXML and applies each
            // cell's pattern, giving the text used in the summary row of the HTML table.
            string totalQtyOut = worksheet.Cell(totalsRow, 15).GetFormattedString();
            string totalAmountOut = worksheet.Cell(totalsRow, 16).GetFormattedString();
            string totalSupplementaryDuty = worksheet.Cell(totalsRow, 17).GetFormattedString();
            string totalVat = worksheet.Cell(totalsRow, 18).GetFormattedString();

            // Fix cultures where . is not used as decimal seperator (sometimes the result is like ".84" instead of "0.84")
            if (totalQtyOut.StartsWith(".") || totalQtyOut.StartsWith("-."))
            {
                // Only the first "." is replaced with "0.", so ".84" becomes "0.84" and "-.84"
                // becomes "-0.84".
                Regex reg = new Regex(Regex.Escape("."));
                var convert = reg.Replace(totalQtyOut, "0.", 1);
                totalQtyOut = convert;
            }
            if (totalAmountOut.StartsWith(".") || totalAmountOut.StartsWith("-."))
            {
                Regex reg = new Regex(Regex.Escape("."));
                var convert = reg.Replace(totalAmountOut, "0.", 1);
                totalAmountOut = convert;
            }
            if (totalSupplementaryDuty.StartsWith(".") || totalSupplementaryDuty.StartsWith("-."))
            {
                Regex reg = new Regex(Regex.Escape("."));
                var convert = reg.Replace(totalSupplementaryDuty, "0.", 1);
                totalSupplementaryDuty = convert;
            }
            if (totalVat.StartsWith(".") || totalVat.StartsWith("-."))
            {
                Regex reg = new Regex(Regex.Escape("."));
                var convert = reg.Replace(totalVat, "0.", 1);
                totalVat = convert;
            }

            Guid guid = Guid.NewGuid();
            // The temporary workbook lives in a subfolder of the system temp path, created on
            // demand. It gets a fresh Guid name so separate renders do not write to the same file.
            string folder = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
            var pathToSave = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", $"{guid}.xlsx");
            // The saved file is reopened twice below; each pass loads a new workbook from it,
            // first to rewrite values and then to read them.
            workbook.SaveAs(pathToSave);


            if (generalLedgerTransactions != null && generalLedgerTransactions.Any())
            {
                #region Formatting of Number

                XLWorkbook xlWorkbook = new XLWorkbook(pathToSave);
                IXLWorksheet xlWorksheet = xlWorkbook.Worksheet(1);
                // The rewrite pass is bounded by the last used row and column, which covers the
                // data rows, the totals row and every column up to Z.
                int rowCount = xlWorksheet.LastRowUsed().RowNumber();
                int columnCount = xlWorksheet.LastColumnUsed().ColumnNumber();

                int currentColumnIncrement = 1;
                int currentRowIncrement = 1;
                // Walks every cell row by row; the column counter is reset to 1 after each row.
                while (currentRowIncrement <= rowCount)
                {
                    while (currentColumnIncrement <= columnCount)
                    {
                        //to remove the . at the start of the value
                        string gettingValue = xlWorksheet.Cell(currentRowIncrement, currentColumnIncrement).GetFormattedString();
                        double doubleVal;
                        bool isDouble = double.TryParse(gettingValue, out doubleVal);
                        // A value that displays with a leading dot and parses as a number is
                        // replaced by its "0."-prefixed text and given the number pattern again.
                        // The totals row and the quantity columns C, E, G, O and X are left
                        // untouched.
                        if ((gettingValue.StartsWith(".")) || (gettingValue.StartsWith("-.")))
                        {
                            if (isDouble)
                            {
                                Regex reg = new Regex(Regex.Escape("."));
                                var convert = reg.Replace(gettingValue, "0.", 1);
                                if (xlWorksheet.LastRowUsed().RowNumber() != currentRowIncrement && currentColumnIncrement != 3 && currentColumnIncrement != 5 && currentColumnIncrement != 7 && currentColumnIncrement != 15 && currentColumnIncrement != 24)
                                {
                                    // Example: an amount cell showing ".5" is rewritten with the
                                    // text "0.5".
                                    xlWorksheet.Cell(currentRowIncrement, currentColumnIncrement).Value = convert;
                                    xlWorksheet.Cell(currentRowIncrement, currentColumnIncrement).Style.NumberFormat.Format = numberFormatString;
                                }
                            }
                        }
                        currentColumnIncrement++;
                    }
                    currentRowIncrement++;
                    currentColumnIncrement = 1;
                }
                xlWorkbook.SaveAs(pathToSave);

                #endregion

                #region To Read Data of Excel into HTML rows
                // The file is loaded a third time; this pass only reads display text for the HTML
                // table.
                XLWorkbook workbook2 = new XLWorkbook(pathToSave);
                var HtmlFormation = workbook2.Worksheet(1);
                // Every data row fills column A and the totals row has cells, so the count of used
                // rows equals the totals row number and the loop visits every row.
                int totalRow = HtmlFormation.RowsUsed(XLCellsUsedOptions.AllContents).Count();
                int totalColumn = HtmlFormation.LastColumnUsed().ColumnNumber();
                List<string> stringList = new List<string>();

                for (int currentRow = 1; currentRow <= totalRow; currentRow++)
                {
                    // Each row becomes one tr with 26 HTML-encoded cells in sheet order, with
                    // numeric columns right-aligned and party columns left-aligned. The string is
                    // built for the totals row too but kept only for the other rows.
                    string trStoring = $"<tr>" +
                        $" <td class=\"tg-0pky\" style=\"text-align: center;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 1).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 2).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 3).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 4).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 5).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 6).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 7).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 8).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 9).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 10).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 11).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 12).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 13).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 14).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 15).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 16).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 17).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 18).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 19).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 20).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 21).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 22).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 23).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 24).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\" style=\"text-align: end;\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 25).GetFormattedString())}</td> " +
                        $" <td class=\"tg-0pky\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 26).GetFormattedString())}</td> " +
                        $" </tr>";
                    // Data rows are appended as built; the last used row, which is the totals row,
                    // is emitted as a summary row instead.
                    if (HtmlFormation.LastRowUsed().RowNumber() != currentRow)
                    {
                        stringList.Add(trStoring);
                    }
                    if (HtmlFormation.LastRowUsed().RowNumber() == currentRow)
                    {
                        // The summary row merges the first two columns into a "Total :" label, so
                        // it has 25 cells for 26 columns. Columns O to R use the patched total
                        // strings, and the rest show whatever the totals row holds in those
                        // columns.
                        string last_Tr = $"<tr>" +
                            //Group
                            $" <td class=\"tg-6ic8\" colspan=\"2\">Total :</td> " +
                            //Field3
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 3).GetFormattedString())}</td> " +
                            //Field4
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 4).GetFormattedString())}</td> " +
                            //Field5
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 5).GetFormattedString())}</td> " +
                            //Field6
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 6).GetFormattedString())}</td> " +
                            //Field7
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 7).GetFormattedString())}</td> " +
                            //Field8
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 8).GetFormattedString())}</td> " +
                            //Field9
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 9).GetFormattedString())}</td> " +
                            //Field10
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 10).GetFormattedString())}</td> " +
                            //Field11
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 11).GetFormattedString())}</td> " +
                            //Field12
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 12).GetFormattedString())}</td> " +
                            //Field13
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 13).GetFormattedString())}</td> " +
                            //Field14
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 14).GetFormattedString())}</td> " +
                            //Field15
                            $" <td class=\"tg-fymr\" style=\"text-align: end;\">{WebUtility.HtmlEncode(totalQtyOut)}</td> " +
                            //Field16
                            $" <td class=\"tg-fymr\" style=\"text-align: end;\">{WebUtility.HtmlEncode(totalAmountOut)}</td> " +
                            //Field17
                            $" <td class=\"tg-fymr\" style=\"text-align: end;\">{WebUtility.HtmlEncode(totalSupplementaryDuty)}</td> " +
                            //Field18
                            $" <td class=\"tg-fymr\" style=\"text-align: end;\">{WebUtility.HtmlEncode(totalVat)}</td> " +
                            //Field19
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 19).GetFormattedString())}</td> " +
                            //Field20
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 20).GetFormattedString())}</td> " +
                            //Field21
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 21).GetFormattedString())}</td> " +
                            //Field22
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 22).GetFormattedString())}</td> " +
                            //Field23
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 23).GetFormattedString())}</td> " +
                            //Field24
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 24).GetFormattedString())}</td> " +
                            //Field25
                            $" <td class=\"tg-fymr\">{WebUtility.HtmlEncode(HtmlFormation.Cell(currentRow, 25).GetFormattedString())}</td> " +
                            //Field26
                            $" <td class=\"tg-fymr\"></td> " +
                            $" </tr>";
                        stringList.Add(last_Tr);
                    }
                }
                #endregion

                #region Deleting Temp Excel file
                // The temporary workbook is deleted once its content has been copied into
                // stringList.
                if (File.Exists(pathToSave))
                {
                    File.Delete(pathToSave);
                }
                #endregion

                #region HTML
                String html = "";
                // The English template is the default, and language "bn" switches to the template
                // in the Bn folder. If the chosen file does not exist, html stays empty and only
                // the print script is written.
                String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.2.1_en.html");
                if (TwoAccountsWebdotNet.Globalization.Languages.GetLanguage() == "bn")
                {
                    path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.2.1_bn.html");
                }
                if (File.Exists(path))
                {
                    string html_read = File.ReadAllText(path);
                    // The template is a composite format string with {0} shop name, {1} address,
                    // {2} bin, {3} item name and {4} the joined table rows. Any other literal
                    // braces in it must be doubled, or String.Format throws.
                    html = String.Format(html_read,
                    WebUtility.HtmlEncode(shopName),
                    WebUtility.HtmlEncode(address),
                    WebUtility.HtmlEncode(bin),
                    WebUtility.HtmlEncode(item),
                    string.Join("", stringList));

                    // Script elements in the filled template are removed before writing, so the
                    // only script this view emits is the one added below.
                    Regex regex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
                    html = regex.Replace(html, "");
                }
                #endregion

                //print in html file
                using (Div div = Div(@class: "mushakPrint",
                    styles: "padding: 30px;width: 0px;"))
                {
                    // The filled template goes out inside a div with class mushakPrint and fixed
                    // padding.
                    Write(html);
                    // The script replaces every table-cell button labelled with either print
                    // caption by a button that calls printDivMushak. That function joins the inner
                    // HTML of each element with class htmlTemplateMushak_6_2_1, separated by page
                    // breaks, writes it into a new window and prints it. The new button's label
                    // comes from Strings.PrintMushak.
                    Write(@"<script type=""text/javascript"">Array.from(document.querySelectorAll('td button')).forEach((element, index) => {" +
                        @" if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" " +
                        @"onclick=""printDivMushak()"">"
                        + Strings.PrintMushak + @"</button>'); element.remove() } }); /* print */" +
                        @" function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_2_1')).forEach((element, index) =>" +
                        @" { printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }); var winPrint = " +
                        @"window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0');" +
                        @" winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>"
                        ); //print button

                }
            }
        }
    }
}
