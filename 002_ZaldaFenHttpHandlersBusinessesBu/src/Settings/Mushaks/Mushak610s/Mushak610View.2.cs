/*
 * Builds a printable report for one Mushak610 record: it gathers general-ledger lines in the
 * record's date range whose amount exceeds 200000 and splits them into a purchase list and a sales
 * list. Each qualifying transaction becomes one row of seven text columns, and those rows are
 * written to a temporary Excel workbook per list. The workbooks are saved, reloaded and read back
 * as formatted cell text, and that text becomes HTML table rows. The rows and the business details
 * fill a language-specific HTML template, which is written inside a wrapper div together with a
 * script that swaps the page's Print button for one that prints every template block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using Sentry;
using HttpFramework.Html;
using TwoAccountsWebdotNet.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using System.Globalization;
using ZaldaFen.Extensions;
using WrittenNumber;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak610s
{
    using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;
    using ProtoBuf;

    /// <summary>
    /// View for one stored Mushak610 record, looked up by FileID and Key; it supplies a title, an
    /// edit form and the rendered report body.
    /// </summary>
    [ProtoContract]
    sealed class Mushak610View : NakedView<Mushak610>
    {
        internal override string GetTitle()
        {
            // Returns null when no record with this Key exists, so the caller gets no title rather
            // than an error.
            Mushak610 o = ApplicationData.Get(FileID).SingleOrDefault<Mushak610>(Key);

            if (o is null)
                return null;
            else
                return o.FromDate.ToLocalShortDisplayString();
        }

        protected override Form GetEditHandler()
        {
            // The edit form is pointed at the same file and key, so it edits the record this view
            // shows.
            return new Mushak610Form
            {
                FileID = FileID,
                Key = Key
            };
        }

        /// <summary>
        /// Renders the report for record o; with a null record, or with no qualifying purchase or
        /// sales lines, it writes nothing at all.
        /// </summary>
        protected override void InnerGet3(Mushak610 o, string name)
        {
            if (o is null)
                return;

            BusinessDetails bd = ApplicationData.Get(FileID).Single<BusinessDetails>();
            // The business name is what goes into the template's first
            // placeholder.
            string businessName = bd.Name ?? "";
            // Stays empty unless the business has a custom field with the matching id.
            string businessBin = "";
            string businessAddress = bd.Address ?? "";

            if (bd.CustomFields is not null)
            {
                foreach (KeyValuePair<Guid, string> cf in bd.CustomFields)
                {
                    // Guid.ToString produces lowercase hyphenated text, so comparing it with this
                    // lowercase constant matches the field id.
                    if (cf.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        businessBin = cf.Value.ToString();
                    }
                }
            }

            BaseCurrency cur = ApplicationData.Get(FileID).Single<BaseCurrency>();

            string currencyDecimals = cur.DecimalPlaces.ToString();

            if (String.IsNullOrWhiteSpace(currencyDecimals))
                currencyDecimals = "2";

            Database database = ApplicationData.Get(FileID);

            // Purchase-side lines: non-tax lines from purchase invoices, payments, expense claims
            // or journal entries, dated within FromDate..ToDate inclusive, with an amount strictly
            // above 200000; an amount of exactly 200000 is left out.
            GeneralLedgerTransaction[] purchaseLedger = new GeneralLedger(FileID).Where(x => x.IsTaxTransaction is false && (x.Transaction is PurchaseInvoice || x.Transaction is Payment || x.Transaction is ExpenseClaim || x.Transaction is JournalEntry) && x.Date >= o.FromDate && x.Date <= o.ToDate && x.TransactionAmount > 200000).ToArray();
            // Sales-side lines use the same date, tax and amount rules, restricted to sales
            // invoices, receipts and journal entries.
            GeneralLedgerTransaction[] salesLedger = new GeneralLedger(FileID).Where(x => x.IsTaxTransaction is false && (x.Transaction is SalesInvoice || x.Transaction is Receipt || x.Transaction is JournalEntry) && x.Date >= o.FromDate && x.Date <= o.ToDate && x.TransactionAmount > 200000).ToArray();

            // Returning here skips the template and the print script as well, so the page body
            // stays empty.
            if ((purchaseLedger is null || !purchaseLedger.Any()) && (salesLedger is null || !salesLedger.Any()))
            {
                return;
            }

            List<string> bodyPurchase = new List<string>();
            List<string> bodySales = new List<string>();

            Mushak610[] recordsThisPeriod = ApplicationData.Get(FileID).OfType<Mushak610>().ToArray();

            DateAndNumberFormat dateNumberFormat = database.Single<DateAndNumberFormat>();
            // Default column-3 format, replaced by the file's own date format when one is set.
            string dateFormat = "yyyy-MM-dd";

            if (!string.IsNullOrWhiteSpace(dateNumberFormat.DateFormat))
            {
                dateFormat = dateNumberFormat.DateFormat;
            }

            string numberFormat = "";

            if (!string.IsNullOrWhiteSpace(dateNumberFormat.NumberFormat))
            {
                // The stored number format is Base64 text holding a protobuf-serialized
                // NumberFormatParts, which supplies the group separator and group sizes.
                using (MemoryStream ms = new MemoryStream(System.Convert.FromBase64String(dateNumberFormat.NumberFormat)))
                {
                    DateAndNumberFormat.NumberFormatParts nf = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);

                    NumberFormatInfo nfi = new NumberFormatInfo();
                    // Decimal digits follow the base currency, and the decimal separator is always
                    // ".", whatever the stored format says.
                    nfi.NumberDecimalDigits = System.Convert.ToInt32(cur.DecimalPlaces);
                    nfi.NumberDecimalSeparator = ".";
                    nfi.NumberGroupSeparator = nf.GroupSeparator;
                    nfi.NumberGroupSizes = nf.GroupSizes;

                    // Formats a sample number and turns its digits 1-9 into "#" to get an Excel
                    // pattern; with separator ",", sizes [3] and 2 decimals, "123,456,789.00"
                    // becomes "###,###,###.00", and sizes [3,2] give "##,##,##,###.00". The zeros
                    // stay as "0".
                    numberFormat = Regex.Replace(123456789d.ToString("N", nfi), "[1-9]", "#");
                }
            }

            XLWorkbook workbookPurchase = new XLWorkbook();
            XLWorkbook workbookSales = new XLWorkbook();

            IXLWorksheet worksheetPurchase = workbookPurchase.Worksheets.Add("LanlaToWebPurchase");
            IXLWorksheet worksheetSales = workbookSales.Worksheets.Add("LanlaToWebSales");

            string serialNo = "";
            string reference = "";
            string date = "";
            decimal? amount = null;
            string supplier = "";
            string address = "";
            string gstNumberSupplier = "";

            string customerName = "";
            string customerAddress = "";
            string gstNumber = "";

            // Each tuple is one report row: serial, reference with date, date, amount text, party
            // name, party address and the party's custom-field registration value.
            List<(string column1, string column2, string column3, string column4, string column5, string column6, string column7)> purchaseTable = new List<(string column1, string column2, string column3, string column4, string column5, string column6, string column7)>();
            List<(string column1, string column2, string column3, string column4, string column5, string column6, string column7)> salesTable = new List<(string column1, string column2, string column3, string column4, string column5, string column6, string column7)>();

            // Counts transaction groups, including groups that add no row, so column1 can skip
            // numbers; the sheet-writing loop numbers rows again from 1.
            int i = 1;

            // Grouping by Transaction yields one candidate row per source transaction, holding
            // only that transaction's lines that passed the filter above.
            foreach (IGrouping<Transaction, GeneralLedgerTransaction> group in purchaseLedger.GroupBy(x => x.Transaction))
            {
                if (group.Key is PurchaseInvoice || group.Key is Payment || group.Key is ExpenseClaim)
                {
                    serialNo = i.ToString();
                    // Reference text is "REF — date", or the date alone when the reference is
                    // blank; a date equal to DateTime.MinValue is passed on as null instead.
                    reference = (string.IsNullOrWhiteSpace(group.Key.GetReference()) ? "" : group.Key.GetReference() + " — ") + group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                    date = group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                    // Every line in the group is already non-tax, so this is simply the first
                    // line's amount.
                    amount = group.Where(x => x.IsTaxTransaction is false).Select(x => x.TransactionAmount).FirstOrDefault();
                    supplier = group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                    address = group.Select(x => x.Supplier?.Address).FirstOrDefault();
                    // Registration value comes from the first line whose supplier has the custom
                    // field with this id; it is null when none has it.
                    gstNumberSupplier = group.Where(x => x.Supplier?.CustomFields is not null && x.Supplier.CustomFields.ContainsKey(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).Select(x => x.Supplier.CustomFields[new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")]).FirstOrDefault();

                    purchaseTable.Add((serialNo, reference, date, amount.ToNumberString(), supplier, address, gstNumberSupplier));
                }
                else if (group.Key is JournalEntry journal)
                {
                    // Only journals whose linked lines, taken over the whole journal and not just
                    // the filtered group, sum to zero are considered.
                    if (group.Key.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine is not null).Sum(x => x.TransactionAmount) == 0)
                    {
                        GeneralLedgerTransaction[] ledgerTransactions = group.Key.GetGeneralLedgerTransactions(database);
                        GeneralLedgerTransaction[] filteredByLinkAccount = ledgerTransactions.Where(x => x.TransactionLine is not null).ToArray();
                        // Text of the first taxed line's rate; the journal is listed only when
                        // this text is not blank.
                        var rate = filteredByLinkAccount.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                        if (journal.ForTaxPurposesThisIs == TaxTransactionType.Purchase && !string.IsNullOrWhiteSpace(rate))
                        {
                            serialNo = i.ToString();
                            // This branch writes the date with ToShortDateString, unlike the other
                            // branches.
                            reference = (string.IsNullOrWhiteSpace(journal.Reference) ? "" : journal.Reference + " — ") + journal.Date.ToShortDateString();
                            date = group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                            // Purchase amount is the sum of the positive non-tax linked lines;
                            // lines +700, +300 and -1000 give 1000.
                            amount = filteredByLinkAccount.Where(x => x.IsTaxTransaction is false).Select(x => x.TransactionAmount).Where(x => x > 0).Sum();
                            // Supplier comes first from journal lines that name an
                            // accounts-payable supplier found in the database, and otherwise from
                            // the ledger group's supplier or contact.
                            supplier = journal.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => database.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.GetCodeAndName() ?? group.Select(x => x.Supplier?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                            address = journal.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => database.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.Address ?? group.Select(x => x.Supplier?.Address).FirstOrDefault();
                            // Falls back to the group's suppliers and finally to an empty string,
                            // so this column is never null for journal rows.
                            gstNumberSupplier = journal.Lines?.Where(line => line.AccountsPayableSupplier.HasValue).Select(line => database.SingleOrDefault<Supplier>(line.AccountsPayableSupplier.Value)).Where(x => x != null).FirstOrDefault()?.CustomFields?.GetValueOrDefault(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")) ?? group.Select(x => x.Supplier?.CustomFields?.GetValueOrDefault(new Guid("8a8d00c5-30a9-43d8-bbce-87c1ac31aa40"))).FirstOrDefault() ?? "";

                            purchaseTable.Add((serialNo, reference, date, amount.ToNumberString(), supplier, address, gstNumberSupplier));
                        }
                    }
                }

                ++i;
            }

            i = 1;

            foreach ((string column1, string column2, string column3, string column4, string column5, string column6, string column7) in purchaseTable)
            {
                // Column 1 takes the sheet row number, not the stored serial, so rows are numbered
                // 1, 2, 3 with no gaps.
                worksheetPurchase.Cell(i, 1).Value = i;
                worksheetPurchase.Cell(i, 2).Value = column2;
                worksheetPurchase.Cell(i, 3).Value = column3;
                // The date and number formats go on the cell styles, and GetFormattedString later
                // reads the cells back under those styles.
                worksheetPurchase.Cell(i, 3).Style.DateFormat.Format = dateFormat;
                worksheetPurchase.Cell(i, 4).Value = column4;
                worksheetPurchase.Cell(i, 4).Style.NumberFormat.Format = numberFormat;
                worksheetPurchase.Cell(i, 5).Value = column5;
                worksheetPurchase.Cell(i, 6).Value = column6;
                worksheetPurchase.Cell(i, 7).Value = column7;

                i++;
            }

            i = 1;
            string serialNoSales = "";
            string referenceSales = "";
            string dateSales = "";
            decimal? amountSales = null;
            string customerNameSales = "";
            string customerAddressSales = "";
            string gstNumberSales = "";
            foreach (IGrouping<Transaction, GeneralLedgerTransaction> group in salesLedger.GroupBy(x => x.Transaction))
            {
                if (group.Key is SalesInvoice || group.Key is Receipt)
                {
                    serialNoSales = i.ToString();
                    referenceSales = (string.IsNullOrWhiteSpace(group.Key.GetReference()) ? "" : group.Key.GetReference() + " — ") + group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                    dateSales = group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                    amountSales = group.Where(x => x.IsTaxTransaction is false).Select(x => x.TransactionAmount).FirstOrDefault();
                    customerName = group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                    customerAddress = group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                    // Customer registration value uses a different custom-field id from the
                    // supplier one.
                    gstNumber = group.Where(x => x.Customer?.CustomFields is not null && x.Customer.CustomFields.ContainsKey(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).Select(x => x.Customer.CustomFields[new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")]).FirstOrDefault();

                    salesTable.Add((serialNoSales, referenceSales, dateSales, amountSales.ToNumberString(), customerName, customerAddress, gstNumber));
                }
                else if (group.Key is JournalEntry journal)
                {
                    // Same balanced-journal rule as on the purchase side.
                    if (group.Key.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine is not null).Sum(x => x.TransactionAmount) == 0)
                    {
                        GeneralLedgerTransaction[] ledgerTransactions = group.Key.GetGeneralLedgerTransactions(database);
                        GeneralLedgerTransaction[] filteredByLinkAccount = ledgerTransactions.Where(x => x.TransactionLine is not null).ToArray();
                        var rate = filteredByLinkAccount.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                        if (journal.ForTaxPurposesThisIs == TaxTransactionType.Sales && !string.IsNullOrWhiteSpace(rate))
                        {
                            serialNoSales = i.ToString();
                            referenceSales = (string.IsNullOrWhiteSpace(group.Key.GetReference()) ? "" : group.Key.GetReference() + " — ") + group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                            dateSales = group.Where(x => x.IsTaxTransaction is false).Select(x => (x.Date == DateTime.MinValue) ? (DateTime?)null : (DateTime?)x.Date).FirstOrDefault().ToLocalShortDisplayString();
                            // Sales amount is the sum of negative non-tax linked lines, made
                            // positive; lines -300, -200 and +500 give 500.
                            amountSales = filteredByLinkAccount.Where(x => x.IsTaxTransaction is false).Where(x => x.TransactionAmount < 0).Select(x => x.TransactionAmount).Sum() * -1;
                            // Customer comes from journal lines naming an accounts-receivable
                            // customer found in the database, and otherwise from the group's
                            // customer or contact.
                            customerNameSales = journal.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => database.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.GetCodeAndName() ?? group.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                            customerAddressSales = journal.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => database.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.BillingAddress ?? group.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                            gstNumber = journal.Lines?.Where(line => line.AccountsReceivableCustomer.HasValue).Select(line => database.SingleOrDefault<Customer>(line.AccountsReceivableCustomer.Value)).Where(x => x != null).FirstOrDefault()?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")) ?? group.Select(x => x.Customer?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).FirstOrDefault() ?? "";

                            // Journal rows carry the customerNameSales and customerAddressSales
                            // values, while invoice and receipt rows carry customerName and
                            // customerAddress.
                            salesTable.Add((serialNoSales, referenceSales, dateSales, amountSales.ToNumberString(), customerNameSales, customerAddressSales, gstNumber));
                        }
                    }
                }

                ++i;
            }

            i = 1;

            foreach ((string column1, string column2, string column3, string column4, string column5, string column6, string column7) in salesTable)
            {
                // Rows are renumbered from 1, the same way as on the purchase sheet.
                worksheetSales.Cell(i, 1).Value = i;
                worksheetSales.Cell(i, 2).Value = column2;
                worksheetSales.Cell(i, 3).Value = column3;
                worksheetSales.Cell(i, 3).Style.DateFormat.Format = dateFormat;
                worksheetSales.Cell(i, 4).Value = column4;
                worksheetSales.Cell(i, 4).Style.NumberFormat.Format = numberFormat;
                worksheetSales.Cell(i, 5).Value = column5;
                worksheetSales.Cell(i, 6).Value = column6;
                worksheetSales.Cell(i, 7).Value = column7;

                i++;
            }
            // A fresh GUID per workbook gives each render its own file names, so concurrent
            // renders never write to the same path.
            Guid gStr = Guid.NewGuid();
            Guid gStr2 = Guid.NewGuid();
            string tempFilepath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");

            // The shared subfolder under the system temp path is created on first use.
            if (!Directory.Exists(tempFilepath))
            {
                Directory.CreateDirectory(tempFilepath);
            }

            string filePath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", gStr.ToString() + ".xlsx");
            string filePath2 = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", gStr2.ToString() + ".xlsx");

            // Both workbooks must be saved before they can be reopened from these paths below.
            workbookPurchase.SaveAs(filePath);
            workbookSales.SaveAs(filePath2);

            // The report rows are read from these reloaded copies.
            var workbook = new XLWorkbook(filePath);
            var workbook2 = new XLWorkbook(filePath2);

            var worksheet = workbook.Worksheet(1);
            var worksheet2 = workbook2.Worksheet(1);

            int? row = 0;

            var val = worksheet.RowsUsed().Count();
            row = worksheet.RowsUsed().Count();
            int? row2 = 0;

            var val2 = worksheet2.RowsUsed().Count();
            row2 = worksheet2.RowsUsed().Count();

            // Rows were written without gaps from row 1, so the used-row count equals the number
            // of table rows; every cell is HTML-encoded before it enters the markup.
            for (int j = 1; j <= worksheet.RowsUsed().Count(); j++)
            {
                string bodyRowPurchase =
                    $"<tr>" +
                    $" <td class=\"tg-0pky\" style=\"text-align: center;\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 1).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 2).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 3).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 4).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 5).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 6).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet.Cell(j, 7).GetFormattedString())}</td>" +
                    $" </tr>";

                bodyPurchase.Add(bodyRowPurchase);
            }

            // Builds the sales rows the same way as the purchase rows.
            for (int k = 1; k <= worksheet2.RowsUsed().Count(); k++)
            {
                string bodyRowSales =
                    $"<tr>" +
                    $" <td class=\"tg-0pky\" style=\"text-align: center;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 1).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 2).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 3).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 4).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 5).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 6).GetFormattedString())}</td>" +
                    $" <td class=\"tg-0pky\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(k, 7).GetFormattedString())}</td>" +
                    $" </tr>";

                bodySales.Add(bodyRowSales);
            }

            // The temporary files are deleted once every row has been read.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
            if (File.Exists(filePath2))
            {
                File.Delete(filePath2);
            }

            // Custom (or hardcoded) writing of the records...
            string html = "";

            // Locate and load the HTML (HyperText Markup Language) template file...
            string templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.10_en.html");

            // With the Bengali ("bn") interface language the Bengali template is used; any other
            // language gets the English one.
            if (Languages.GetLanguage() == "bn")
            {
                templatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.10_bn.html");
            }
            // When the template file is missing, html stays empty and only the wrapper div and the
            // print script are written.
            if (File.Exists(templatePath))
            {
                string template = File.ReadAllText(templatePath);

                // Placeholders are filled in order: {0} is the business name, {1} the business
                // BIN, {2} the purchase rows and {3} the sales rows. Any literal
                // brace in the template must be doubled, or string.Format throws a
                // FormatException.
                html = string.Format(
                    template, System.Net.WebUtility.HtmlEncode(businessName), System.Net.WebUtility.HtmlEncode(businessBin), string.Join("", bodyPurchase), string.Join("", bodySales));

                // The non-greedy match removes each script element from the filled template up to
                // its first closing tag, whether it came from the template or from row text.
                Regex regex = new Regex(@"<script[^>]*>[\s\S]*?</script>");

                html = regex.Replace(html, "");
            }

            // The class, as Mushak610View.cs (left out) and the other forms write it (SendEmail knows a form by it); the padding is a style.
            using (Div export = Div(@class: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                // The filled template is written as-is; the row values and business fields were
                // already HTML-encoded.
                Write(html);

                // Script that turns each table button whose text is Print (English or Bengali)
                // into a PrintMushak button calling printDivMushak. That function joins the inner
                // HTML of every element with class htmlTemplateMushak_6_10, puts a page break
                // after each one, opens a popup window, prints it and closes the popup.
                Write(@"<script type=""text/javascript"">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">" + Strings.PrintMushak + @"</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_10')).forEach((element, index) => { printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
