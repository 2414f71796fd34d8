/*
 * Renders a saved Mushak610 record as a report built fresh from the general ledger. It keeps
 * non-tax ledger lines that fall within the record's FromDate to ToDate range and exceed 200,000,
 * and turns each source transaction into one purchase row or one sales row. The rows are collected
 * as tuples and written to two ClosedXML workbooks. The workbooks are saved to temp files and
 * reopened, and each used row is read back as formatted text into HTML table rows. Those rows and
 * the business names fill the Mushak_6.10.html template, which is written inside a div with a
 * script that swaps the page's Print button for one that prints the template.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Mail;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using DotLiquid;
using HttpFramework;
using HttpFramework.Html;
using MimeKit;
using ProtoBuf;
using Sentry;
using LanlaToWebdotNet;
using LanlaToWebdotNet.Globalization;
using LanlaToWebdotNet.Message;
using LanlaToWebdotNet.Model;
using LanlaToWebdotNet.Model.Enums;
using LanlaToWebdotNet.Query;
using LanlaToWebdotNet.Query.GeneralLedger;
using LanlaToWebdotNet.Webdot;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak610s
{
    [ProtoContract]
    internal sealed class Mushak610View : NakedView<Mushak610>
    {
        /// <summary>
        /// Uses the record's FromDate as the page title, and returns null when no Mushak610 matches
        /// Key in the file.
        /// </summary>
        internal override string GetTitle()
        {
            Mushak610 o = ApplicationData.Get(FileID).SingleOrDefault<Mushak610>(Key);
            return o == null ? null : o.FromDate.ToLocalShortDisplayString();
        }

        /// <summary>
        /// Edits open a Mushak610Form bound to the same file and key, so changes affect the record
        /// this view renders.
        /// </summary>
        protected override Form GetEditHandler() => new Mushak610Form { FileID = FileID, Key = Key };

        protected override void InnerGet3(Mushak610 o, string name)
        {
            // When no record was loaded, the view writes nothing at all.
            if (!(o is null))
            {
                BusinessDetails bd = ApplicationData.Get(base.FileID).Single<BusinessDetails>();

                // A missing English name becomes an empty string, so the template still receives
                // text.
                string name_en = bd.Name ?? "";
                string name_bn = "";

                if (bd.CustomFields is not null)
                {
                    foreach (var customField in bd.CustomFields)
                    {
                        // The Bengali name is stored as a business custom field under a fixed key.
                        // The loop doesn't stop at a match, so the last matching entry wins, and
                        // the name stays empty if none matches.
                        if (customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                        {
                            name_bn = customField.Value.ToString();
                        }
                    }
                }

                string address_en = bd.Address ?? "";

                // The base currency supplies DecimalPlaces for the number format built further
                // down.
                BaseCurrency x = ApplicationData.Get(base.FileID).Single<BaseCurrency>();

                Database objDatabase = ApplicationData.Get(base.FileID);

                // Purchase candidates must not be tax lines and must come from a purchase invoice,
                // payment, expense claim or journal entry. They must also fall within FromDate and
                // ToDate inclusive.
                GeneralLedgerTransaction[] PurchaseTransactions = new GeneralLedger(base.FileID)
                    .Where(x =>
                    {
                        if (x.IsTaxTransaction == false
                            && (x.Transaction is PurchaseInvoice
                            || x.Transaction is Payment
                            || x.Transaction is ExpenseClaim
                            || x.Transaction is JournalEntry
                            ))
                        {
                            if (x.Date >= o.FromDate && x.Date <= o.ToDate)
                            {
                                // The test is strictly greater and applies to each ledger line,
                                // not to the document total. A line of exactly 200,000 is dropped,
                                // and a document split into two 150,000 lines contributes nothing.
                                return x.TransactionAmount > 200_000;
                            }
                        }
                        return false;
                    }).ToArray();

                // Sales candidates follow the same date and amount rules. Journal entries pass
                // both filters, and their tax-purpose setting later decides which table they land
                // in.
                GeneralLedgerTransaction[] SalesTransactions = new GeneralLedger(base.FileID)
                    .Where(x =>
                    {
                        if (x.IsTaxTransaction == false
                            && (x.Transaction is SalesInvoice
                            || x.Transaction is Receipt
                            || x.Transaction is JournalEntry
                            ))
                        {
                            if (x.Date >= o.FromDate && x.Date <= o.ToDate)
                            {
                                return x.TransactionAmount > 200_000;
                            }
                        }
                        return false;
                    }).ToArray();


                // When neither side has a qualifying line, the method returns before the template
                // or print script are written.
                if ((PurchaseTransactions == null || PurchaseTransactions.Any() == false) && (SalesTransactions == null || SalesTransactions.Any() == false))
                {
                    return;
                }

                List<string> purchaseTableRows = new List<string>() { };
                List<string> salesTableRows = new List<string>() { };

                DateAndNumberFormat objDateAndNumberFormat = objDatabase.Single<DateAndNumberFormat>();

                // Defaults to a year-month-day pattern when the file has no date format
                // configured.
                string ClosedXMLDateFormat = "yyyy-MM-dd";

                if (!string.IsNullOrWhiteSpace(objDateAndNumberFormat.DateFormat))
                {
                    ClosedXMLDateFormat = objDateAndNumberFormat.DateFormat;
                }

                // Stays empty when the file has no number format configured.
                string ClosedXMLnumberFormat = "";

                if (!string.IsNullOrWhiteSpace(objDateAndNumberFormat.NumberFormat))
                {
                    // The stored number format is a Base64-encoded protobuf payload that holds the
                    // group separator and the group sizes.
                    using (MemoryStream src = new MemoryStream(Convert.FromBase64String(objDateAndNumberFormat.NumberFormat)))
                    {
                        DateAndNumberFormat.NumberFormatParts numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(src);

                        // The decimal separator is fixed to a dot. Only the grouping and the
                        // decimal places come from configuration.
                        NumberFormatInfo numberFormatInfo = new NumberFormatInfo()
                        {
                            NumberDecimalDigits = Convert.ToInt32(x.DecimalPlaces),
                            NumberDecimalSeparator = ".",
                            NumberGroupSeparator = numberFormatParts.GroupSeparator,
                            NumberGroupSizes = numberFormatParts.GroupSizes,
                        };

                        // A sample number is formatted with these settings and its digits 1 to 9
                        // are replaced by #. For example, group sizes [3,2], a comma separator and
                        // 2 decimal places render 123456789 as 12,34,56,789.00, which becomes
                        // ##,##,##,###.00. Zeros are not replaced, so the decimal places stay as
                        // forced 0 digits.
                        ClosedXMLnumberFormat = Regex.Replace((123456789).ToString("N", numberFormatInfo), "[1-9]", "#");
                    }
                }

                // Each table gets its own workbook with a single sheet. Rows start at row 1 with
                // no header, and the read-back loops further down rely on that.
                var xlWorkbook1 = new XLWorkbook();
                var xlWorkbook2 = new XLWorkbook();
                var finWorksheet1 = xlWorkbook1.Worksheets.Add("LanlaToWebPurchase");
                var finWorksheet2 = xlWorkbook2.Worksheets.Add("LanlaToWebSales");

                // These holders are reused for every row. All seven are reassigned before each Add
                // in both branches, so no value carries over from an earlier group.
                string order = "";
                string TransactionDate = "";
                string TransactionDateClosedXML = "";
                decimal? PurchaseAmount = null;
                string PurchaseCode = "";
                string SupplierAddress = "";
                string SupplierBIN = "";

                List<(string, string, string, string, string, string, string)> finPurchaseRows = new List<(string, string, string, string, string, string, string)>() { };

                // counter increases once per transaction group, including groups that add no row.
                // The order string stored in a tuple can therefore skip numbers.
                int counter = 1;

                // Grouping by Transaction gives one group per source document, so a document with
                // several qualifying lines still yields a single row.
                foreach (var group in PurchaseTransactions.GroupBy(x => x.Transaction))
                {
                    bool IsWhatWeAreLookingFor = group.Key is PurchaseInvoice
                        || group.Key is Payment
                        || group.Key is ExpenseClaim;

                    if (IsWhatWeAreLookingFor)
                    {
                        order = counter.ToString();
                        // Shows the reference and the date joined by an em dash, or only the date
                        // when there is no reference. A DateTime.MinValue date is passed on as
                        // null rather than as a real date.
                        TransactionDate = $"{(!string.IsNullOrWhiteSpace(group.Key.GetReference()) ? group.Key.GetReference() + " — " : $"")}{group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString()}";
                        TransactionDateClosedXML = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString();
                        // The amount is the first non-tax line's amount, not a sum over the group.
                        PurchaseAmount = group.Where(x => !x.IsTaxTransaction).Select(x => x.TransactionAmount).FirstOrDefault();
                        // Falls back to the line's Contact text when no supplier is linked.
                        PurchaseCode = group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        SupplierAddress = group.Select(x => x.Supplier?.Address).FirstOrDefault();
                        // The BIN is read from the supplier's custom field under a fixed key,
                        // taken from the first line whose supplier has it. It stays null when no
                        // line qualifies.
                        SupplierBIN = group.Where(x => x.Supplier?.CustomFields is not null && x.Supplier!.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).Select(x => x.Supplier!.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                        finPurchaseRows.Add((order, TransactionDate, TransactionDateClosedXML, PurchaseAmount.ToNumberString(), PurchaseCode, SupplierAddress, SupplierBIN));
                    }

                    // A journal entry has no document type to match on. It is accepted only when
                    // its transaction-line ledger entries sum to zero, it has a tax line with a
                    // tax code, and it is marked as a purchase for tax purposes.
                    if (group.Key is JournalEntry _journalEntry)
                    {

                        if (group.Key.GetGeneralLedgerTransactions(ApplicationData.Get(base.FileID)).Where(x => x.TransactionLine is not null).Sum(x => x.TransactionAmount) == 0)
                        {
                            GeneralLedgerTransaction[] generalLedgerTransactionsAll = group.Key.GetGeneralLedgerTransactions(objDatabase);

                            GeneralLedgerTransaction[] generalLedgerTransactionsWithTransactionLine = generalLedgerTransactionsAll.Where(x => x.TransactionLine is not null).ToArray();

                            // Rate is the first tax line's rate as text. With no tax line or no
                            // tax code, the nullable value is null and ToString gives an empty
                            // string, which fails the check below. A 0% rate gives "0" and passes.
                            string Rate = generalLedgerTransactionsWithTransactionLine.Where(x => x.IsTaxTransaction).Select(x => (decimal?)x.TaxCode?.Rate).FirstOrDefault().ToString();

                            if (
                                _journalEntry.ForTaxPurposesThisIs == TaxTransactionType.Purchase
                                && string.IsNullOrWhiteSpace(Rate) == false
                               )
                            {
                                order = counter.ToString();
                                TransactionDate = $"{(!string.IsNullOrWhiteSpace(_journalEntry.Reference) ? _journalEntry.Reference + " — " : $"")}{_journalEntry.Date.ToShortDateString()}";
                                TransactionDateClosedXML = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString();
                                // The amount is the sum of all positive non-tax lines of the
                                // entry. For example, debits of 180,000 and 70,000 give 250,000,
                                // which can differ from the single line that passed the 200,000
                                // filter.
                                PurchaseAmount = generalLedgerTransactionsAll.Where(x => !x.IsTaxTransaction && x.TransactionLine is not null && x.TransactionAmount > 0).Sum(x => x.TransactionAmount);
                                PurchaseCode = group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                                SupplierAddress = group.Select(x => x.Supplier?.Address).FirstOrDefault();
                                SupplierBIN = group.Where(x => x.Supplier?.CustomFields is not null && x.Supplier!.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).Select(x => x.Supplier!.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                                finPurchaseRows.Add((order, TransactionDate, TransactionDateClosedXML, PurchaseAmount.ToNumberString(), PurchaseCode, SupplierAddress, SupplierBIN));
                            }
                        }
                    }

                    counter++;
                }

                counter = 1;

                foreach (var (_order, _transactionDate, _transactionDateClosedXML, _purchaseAmount, _purchaseCode, _supplierAddress, _supplierBIN) in finPurchaseRows)
                {
                    // Column 1 takes this loop's own counter, not the tuple's order string, so the
                    // sheet is numbered 1 to n without gaps. The layout is: 1 number, 2 reference
                    // and date, 3 date, 4 amount, 5 code and name, 6 address, 7 BIN. The HTML
                    // builders below depend on this layout.
                    finWorksheet1.Cell(counter, 1).Value = counter;
                    finWorksheet1.Cell(counter, 2).Value = _transactionDate;
                    finWorksheet1.Cell(counter, 3).Value = _transactionDateClosedXML;
                    finWorksheet1.Cell(counter, 3).Style.DateFormat.Format = ClosedXMLDateFormat;
                    finWorksheet1.Cell(counter, 4).Value = _purchaseAmount;
                    finWorksheet1.Cell(counter, 4).Style.NumberFormat.Format = ClosedXMLnumberFormat;
                    finWorksheet1.Cell(counter, 5).Value = _purchaseCode;
                    finWorksheet1.Cell(counter, 6).Value = _supplierAddress;
                    finWorksheet1.Cell(counter, 7).Value = _supplierBIN;

                    counter += 1;
                }

                string SalesOrder = "";
                string SalesTransactionDate = "";
                string SalesTransactionDateClosedXML = "";
                decimal? SalesAmount = null;
                string SalesCode = "";
                string SalesBillingAddress = "";
                string SalesBIN = "";

                List<(string, string, string, string, string, string, string)> finSalesRowsAll = new List<(string, string, string, string, string, string, string)>() { };

                counter = 1;

                // The sales pass mirrors the purchase pass but uses customers, billing addresses
                // and a different custom-field key for the BIN. It accepts only sales invoices and
                // receipts, plus journal entries marked as sales.
                foreach (var group in SalesTransactions.GroupBy(x => x.Transaction))
                {
                    bool IsWhatWeAreLookingFor = group.Key is SalesInvoice
                        || group.Key is Receipt;

                    if (IsWhatWeAreLookingFor)
                    {
                        SalesOrder = counter.ToString();
                        SalesTransactionDate = $"{(!string.IsNullOrWhiteSpace(group.Key.GetReference()) ? group.Key.GetReference() + " — " : $"")}{group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString()}";
                        SalesTransactionDateClosedXML = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString();
                        SalesAmount = group.Where(x => !x.IsTaxTransaction).Select(x => x.TransactionAmount).FirstOrDefault();
                        SalesCode = group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        SalesBillingAddress = group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                        SalesBIN = group.Where(x => x.Customer?.CustomFields is not null && x.Customer!.CustomFields.ContainsKey(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).Select(x => x.Customer!.CustomFields[new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")]).FirstOrDefault();

                        finSalesRowsAll.Add((SalesOrder, SalesTransactionDate, SalesTransactionDateClosedXML, SalesAmount.ToNumberString(), SalesCode, SalesBillingAddress, SalesBIN));
                    }

                    if (group.Key is JournalEntry _journalEntry)
                    {
                        if (group.Key.GetGeneralLedgerTransactions(ApplicationData.Get(base.FileID)).Where(x => x.TransactionLine is not null).Sum(x => x.TransactionAmount) == 0)
                        {
                            GeneralLedgerTransaction[] generalLedgerTransactionsAll = group.Key.GetGeneralLedgerTransactions(objDatabase);

                            GeneralLedgerTransaction[] generalLedgerTransactionsWithTransactionLine = generalLedgerTransactionsAll.Where(x => x.TransactionLine is not null).ToArray();

                            string Rate = generalLedgerTransactionsWithTransactionLine.Where(x => x.IsTaxTransaction).Select(x => (decimal?)x.TaxCode?.Rate).FirstOrDefault().ToString();

                            if (
                                _journalEntry.ForTaxPurposesThisIs == TaxTransactionType.Sales
                                && string.IsNullOrWhiteSpace(Rate) == false
                               )
                            {
                                SalesOrder = counter.ToString();
                                SalesTransactionDate = $"{(!string.IsNullOrWhiteSpace(group.Key.GetReference()) ? group.Key.GetReference() + " — " : $"")}{group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString()}";
                                SalesTransactionDateClosedXML = group.Where(x => !x.IsTaxTransaction).Select(x => x.Date == System.DateTime.MinValue ? (System.DateTime?)null : x.Date).FirstOrDefault().ToLocalShortDisplayString();
                                // Sales journal amounts sum the negative non-tax lines and flip
                                // the sign. For example, credits of -250,000 and -50,000 give
                                // 300,000.
                                SalesAmount = generalLedgerTransactionsAll.Where(x => !x.IsTaxTransaction && x.TransactionLine is not null && x.TransactionAmount < 0).Sum(x => x.TransactionAmount) * -1m;
                                SalesCode = group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                                SalesBillingAddress = group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                                SalesBIN = group.Where(x => x.Customer?.CustomFields is not null && x.Customer!.CustomFields.ContainsKey(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).Select(x => x.Customer!.CustomFields[new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")]).FirstOrDefault();

                                finSalesRowsAll.Add((SalesOrder, SalesTransactionDate, SalesTransactionDateClosedXML, SalesAmount.ToNumberString(), SalesCode, SalesBillingAddress, SalesBIN));
                            }
                        }
                    }

                    counter++;
                }

                counter = 1;

                // The deconstruction reuses the purchase-side names, but here the values are
                // customer and sales data.
                foreach (var (_order, _transactionDate, _transactionDateClosedXML, _purchaseAmount, _purchaseCode, _supplierAddress, _supplierBIN) in finSalesRowsAll)
                {
                    finWorksheet2.Cell(counter, 1).Value = counter;
                    finWorksheet2.Cell(counter, 2).Value = _transactionDate;
                    finWorksheet2.Cell(counter, 3).Value = _transactionDateClosedXML;
                    finWorksheet2.Cell(counter, 3).Style.DateFormat.Format = ClosedXMLDateFormat;
                    finWorksheet2.Cell(counter, 4).Value = _purchaseAmount;
                    finWorksheet2.Cell(counter, 4).Style.NumberFormat.Format = ClosedXMLnumberFormat;
                    finWorksheet2.Cell(counter, 5).Value = _purchaseCode;
                    finWorksheet2.Cell(counter, 6).Value = _supplierAddress;
                    finWorksheet2.Cell(counter, 7).Value = _supplierBIN;

                    counter++;
                }

                // Random GUID file names keep simultaneous renders from overwriting each other's
                // temp workbooks.
                Guid GuidFin613 = Guid.NewGuid();
                Guid GuidFin614 = Guid.NewGuid();

                // 1. Define a temporary directory name
                string TempDirectoryPath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");

                // 2. Create the temporary directory if it doesn't already exist  
                if (!Directory.Exists(TempDirectoryPath))
                {
                    Directory.CreateDirectory(TempDirectoryPath); // Create the directory  
                }

                string xlWorkbook1TempXlsxFilePath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", $"{GuidFin613}.xlsx");
                string xlWorkbook2TempXlsxFilePath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", $"{GuidFin614}.xlsx");

                // Both workbooks are saved and then reopened from disk, and the HTML is built from
                // the reopened copies.
                xlWorkbook1.SaveAs(xlWorkbook1TempXlsxFilePath);
                xlWorkbook2.SaveAs(xlWorkbook2TempXlsxFilePath);

                var xlWorkbookAfterLoad1 = new XLWorkbook(xlWorkbook1TempXlsxFilePath);
                var xlWorkbookAfterLoad2 = new XLWorkbook(xlWorkbook2TempXlsxFilePath);
                var xlWorksheetAfterLoad1 = xlWorkbookAfterLoad1.Worksheet(1);
                var xlWorksheetAfterLoad2 = xlWorkbookAfterLoad2.Worksheet(1);

                // RowsUsed().Count() works as the last row index only because rows were written
                // contiguously from row 1. An empty list gives zero iterations and an empty table
                // body.
                for (int i = 1; i <= xlWorksheetAfterLoad1.RowsUsed().Count(); i++)
                {
                    // Each cell's formatted text is HTML-encoded, so characters such as < or & in
                    // names, addresses and references appear as text. Column 1 is centred and the
                    // amount column is aligned to the end.
                    string textXWFile = $"<tr> " +
                        $"<td class=\"tg-0pky\" style=\"text-align: center;\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 1).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 2).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 3).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 4).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 5).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 6).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad1.Cell(i, 7).GetFormattedString())}</td> " +
                        $"</tr>";

                    purchaseTableRows.Add(textXWFile);
                }

                for (int i = 1; i <= xlWorksheetAfterLoad2.RowsUsed().Count(); i++)
                {
                    string textXWFile = $"<tr> " +
                        $"<td class=\"tg-0pky\" style=\"text-align: center;\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 1).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 2).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 3).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 4).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 5).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 6).GetFormattedString())}</td> " +
                        $"<td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(xlWorksheetAfterLoad2.Cell(i, 7).GetFormattedString())}</td> " +
                        $"</tr>";

                    salesTableRows.Add(textXWFile);
                }

                // The temp files are removed once both reopened sheets have been read into row
                // strings.
                if (File.Exists(xlWorkbook1TempXlsxFilePath))
                {
                    File.Delete(xlWorkbook1TempXlsxFilePath);
                }

                if (File.Exists(xlWorkbook2TempXlsxFilePath))
                {
                    File.Delete(xlWorkbook2TempXlsxFilePath);
                }

                string messageBody = "";

                // The template is read from Data under the application base directory. If it is
                // missing, messageBody stays empty but the print script is still written.
                string messageTemplatePath = Path.Combine($"{AppDomain.CurrentDomain.BaseDirectory}", "Data", "Mushak_6.10.html");

                if (File.Exists(messageTemplatePath))
                {
                    string messageTemplatePath_Text = File.ReadAllText(messageTemplatePath);

                    // Placeholders {0} to {3} receive the English name, the Bengali name, the
                    // purchase rows and the sales rows. As with any string.Format template,
                    // literal braces in the HTML must be doubled or this throws a FormatException.
                    messageBody = string.Format(messageTemplatePath_Text,
                    System.Net.WebUtility.HtmlEncode(name_en),
                    System.Net.WebUtility.HtmlEncode(name_bn),
                    string.Join("", purchaseTableRows),
                    string.Join("", salesTableRows));

                    // Removes every script block from the filled template, so the only script from
                    // this view is the one written below.
                    Regex regex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
                    messageBody = regex.Replace(messageBody, "");
                }

                using (Div div = Div(cssClass: "mushakPrint", style: "padding: 30px;width: 0px;"))
                {
                    Write(messageBody);
                    // The script finds every button in a table cell whose text matches either
                    // Print literal. It replaces each one with a button labelled
                    // Strings.PrintMushak that calls printDivMushak. That function joins the inner
                    // HTML of every element with the htmlTemplateMushak_6_10 class, separated by
                    // page breaks, then writes the result into a new window and prints it. The
                    // template must use that class for anything to print.
                    Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">"
                        + Strings.PrintMushak
                        + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_10')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
                }
            }
        }
    }
}
