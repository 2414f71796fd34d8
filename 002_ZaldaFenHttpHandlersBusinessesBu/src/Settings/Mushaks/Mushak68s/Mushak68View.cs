/*
 * Builds a printable 6.8 document for the debit note. It collects business, supplier and
 * conveyance details, then writes the line amounts of the linked purchase invoice and of the debit
 * note into a temporary ClosedXML worksheet, where formulas derive two more columns per side and a
 * totals row. The workbook is saved to a temp file and reopened to clean up values that start with
 * a bare decimal point, and then only the totals row is turned into one HTML table row. The
 * template file is filled with string.Format, its scripts are stripped, and an inline script
 * replaces the page's Print button with one that prints the template elements. GetTitle and
 * GetEditHandler both find the record by FileID and Key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TwoAccountsWebdotNet;
using HttpFramework;
using HttpFramework.Html;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using System.IO;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Globalization;
using HttpFramework.JavaScript;
using System.Text.RegularExpressions;
using ProtoBuf;
using ClosedXML.Excel;
using HtmlAgilityPack;
using ZaldaFen.HttpHandlers.Businesses.Business.Sales.Invoices;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak68s
{
    /// <summary>
    /// The view of a mushak 6.8
    /// </summary>
    [ProtoContract()]
    internal sealed class Mushak68View : NakedView<Mushak68>
    {
        /// <summary>
        /// The title of the view.
        /// </summary>
        /// <returns>The title.</returns>
        internal override string GetTitle()
        {
            // Returns null when no Mushak68 with this key exists, so the title is empty rather
            // than an exception.
            return ApplicationData.Get(FileID).SingleOrDefault<Mushak68>(Key)?.Reference;
        }

        /// <summary>
        /// Get edit form
        /// </summary>
        /// <returns></returns>
        protected override Form GetEditHandler()
        {
            // The edit form gets the same FileID and Key, so it opens the record shown here.
            return new Mushak68Form() { FileID = FileID, Key = Key };
        }

        /// <summary>
        /// Get inner part
        /// </summary>
        /// <param name="o">The mushak 6.8</param>
        /// <param name="name">Setting name</param>
        protected override void InnerGet3(Mushak68 o, string name)
        {
            // Nothing is written when there is no record or no debit note is linked, because every
            // figure below comes from the debit note.
            if (o == null || !o.DebitNote.HasValue)
            {
                return;
            }
            
            var businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();
            var businessName = businessDetails.Name ?? "";
            var businessBin = "";
            var businessAddress = businessDetails.Address ?? "";

            // Every custom field is scanned, and the one whose key matches the fixed GUID sets the
            // value; with no match the value stays an empty string.
            if (businessDetails.CustomFields != null)
            {
                foreach (var field in businessDetails.CustomFields)
                {
                    var id = field.Key;
                    if (id.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        businessBin = field.Value.ToString();
                    }
                }
            }

            // The base currency's decimal places set NumberDecimalDigits when the number format
            // pattern is built below.
            var decimals = ApplicationData.Get(FileID).Single<BaseCurrency>();
            var decimalPlaces = decimals.DecimalPlaces.ToString();
            if (string.IsNullOrWhiteSpace(decimalPlaces)) { decimalPlaces = "2"; }

            var supplierName = "";
            var supplierBin = "";
            var supplierAddress = "";

            // Without a matching supplier, the name, code and address stay empty strings so that
            // the template can still be filled.
            if (ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier) != null && o.Supplier.HasValue)
            {
                var supplier = ApplicationData.Get(FileID).SingleOrDefault<Supplier>((Guid?)o.Supplier.Value);
                supplierName = supplier.Name ?? "";

                if (supplier.CustomFields != null)
                {
                    foreach (var field in supplier.CustomFields)
                    {
                        var id = field.Key;
                        if (id.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")
                        {
                            supplierBin = field.Value.ToString();
                        }
                    }
                }

                supplierAddress = supplier.Address ?? "";
            }

            var conveyance = "";

            if (o.CustomFields != null)
            {
                foreach (var field in o.CustomFields)
                {
                    var id = field.Key;
                    // Only a non-blank value with this GUID builds a visible row, and the value is
                    // HTML-encoded before it goes into the markup.
                    if (id.ToString() == "c9eb593f-a9e4-4918-8136-7b8105f3f009" && !string.IsNullOrWhiteSpace(field.Value.ToString()))
                    {
                        conveyance = $"<tr> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\">{System.Net.WebUtility.HtmlEncode(field.Value.ToString())}</td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> </tr>";
                    }
                }
            }

            if (String.IsNullOrWhiteSpace(conveyance))
            {
                // When no value exists, the row is still emitted but hidden, so the template
                // placeholder always receives a table row.
                conveyance = "<tr style=\"display: none;\"> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td>  </tr>";
            }

            var debitNote = ApplicationData.Get(FileID).SingleOrDefault<DebitNote>(o.DebitNote);

            // A debit note with no purchase invoice renders nothing, since the original values
            // come from that invoice.
            if (!debitNote.PurchaseInvoice.HasValue)
            {
                return;
            }

            var purchaseInvoice = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(debitNote.PurchaseInvoice);

            // Concatenating null leaves only the date when the reference is blank, for example
            // "DN-5 — 1/2/2024" or just "1/2/2024".
            var debitNoteRef = (!string.IsNullOrWhiteSpace(debitNote.Reference) ? debitNote.Reference + " — " : null) + debitNote.IssueDate.ToShortDateString();
            var debitNoteIssueDate = debitNote.IssueDate.ToLocalShortDisplayString();
            var dateTimeGeneration = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");

            var purchaseInvoiceRef = (!string.IsNullOrWhiteSpace(purchaseInvoice.Reference) ? purchaseInvoice.Reference + " — " : null) + purchaseInvoice.IssueDate.ToShortDateString();

            var narration = debitNote.GetDescriptionOrNull();

            var rows = new List<string>();

            var database = ApplicationData.Get(FileID);

            var dateNumberFormat = database.Single<DateAndNumberFormat>();
            var format = "";

            // The number format stays an empty string when none is stored. In that case the cells
            // below get no custom display format.
            if (!string.IsNullOrWhiteSpace(dateNumberFormat.NumberFormat))
            {
                // The stored format is base64-encoded protobuf holding the group separator and
                // group sizes.
                using (var mem = new MemoryStream(Convert.FromBase64String(dateNumberFormat.NumberFormat)))
                {
                    var d = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(mem);
                    var formatInfo = new System.Globalization.NumberFormatInfo();
                    formatInfo.NumberDecimalDigits = Convert.ToInt32(decimals.DecimalPlaces);
                    formatInfo.NumberDecimalSeparator = ".";
                    formatInfo.NumberGroupSeparator = d.GroupSeparator;
                    formatInfo.NumberGroupSizes = d.GroupSizes;
                    // A sample number is formatted and its digits 1 to 9 are replaced with '#' to
                    // make a pattern. For example, with a "," separator, groups of 3 and 2
                    // decimals, "123,456,789.00" becomes "###,###,###.00". Zeros are not replaced,
                    // so the decimal places become fixed '0' digits.
                    double r = 123456789.0;
                    string result = r.ToString("N", formatInfo);
                    format = Regex.Replace(result, @"[1-9]", "#");
                }
            }

            using (var workbook = new XLWorkbook())
            {
                // Column layout per row: A purchase amount, B purchase quantity, C A times the
                // item code as a percent, D (A+C) times the tax rate. E to H repeat the same four
                // columns for the debit note.
                var worksheet = workbook.Worksheets.Add("TwoAccountsWeb");

                #region [Purchase excel temp save start]
                var purchaseInvoice1 = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(debitNote.PurchaseInvoice);
                var generalLedgerTransaction = purchaseInvoice1.GetGeneralLedgerTransactions(database);
                var transactionLinesPurchaseInvoice1 = generalLedgerTransaction.Where(x => x.TransactionLine != null).ToArray();
                int serialNumberPurchaseInvoice = 1;
                // Each group is one invoice line, written to worksheet row 1, 2, 3 and so on.
                foreach (var transactionLine in transactionLinesPurchaseInvoice1.GroupBy(x => x.TransactionLine))
                {
                    var inventoryItem = database.SingleOrDefault<InventoryItem>(transactionLine.Key.GetItem());
                    var nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(transactionLine.Key.GetItem());
                    var inventoryKit = database.SingleOrDefault<InventoryKit>(transactionLine.Key.GetItem());

                    // The sum counts non-tax amounts plus tax amounts that have no tax component,
                    // so split tax components are left out of column A.
                    worksheet.Cell(serialNumberPurchaseInvoice, 1).Value = transactionLine.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
                    worksheet.Cell(serialNumberPurchaseInvoice, 2).Value = transactionLine.Key.GetQty(purchaseInvoice1);


                    var hsCode = "";

                    // The three checks run in order and a later match overwrites an earlier one,
                    // so a kit value wins over a non-inventory value, which wins over an inventory
                    // value.
                    if (inventoryItem?.CustomFields != null && inventoryItem.CustomFields.ContainsKey((new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))))
                    {
                        hsCode = inventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
                    }

                    if (nonInventoryItem?.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey((new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))))
                    {
                        hsCode = nonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
                    }

                    if (inventoryKit?.CustomFields != null && inventoryKit.CustomFields.ContainsKey((new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))))
                    {
                        hsCode = inventoryKit.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
                    }

                    var newahsCode = "";
                    // A value that doesn't parse as a number is replaced with "0", so the formula
                    // in column C yields zero instead of a broken formula.
                    if (!Double.TryParse(hsCode, out double nhs))
                    {
                        hsCode = "0";
                    }

                    newahsCode = hsCode;


                    var ataxRate = "";

                    // The rate of the last transaction in the group that has a tax code is used.
                    foreach (var transactionLineItem in transactionLine)
                    {
                        if (transactionLineItem.TaxCode != null)
                        {
                            var taxCode1 = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(transactionLineItem.TaxCode.Key);
                            ataxRate = taxCode1.Rate.ToString();
                        }
                    }

                    // Example: A1 = 1000, code 5 and rate 15 give C1 = 1000*5% = 50 and D1 =
                    // (1000+50)*15% = 157.5.
                    worksheet.Cell(serialNumberPurchaseInvoice, 3).FormulaA1 = $"=(A{serialNumberPurchaseInvoice}*{newahsCode}%)";
                    worksheet.Cell(serialNumberPurchaseInvoice, 4).FormulaA1 = $"=(A{serialNumberPurchaseInvoice}+C{serialNumberPurchaseInvoice})*{ataxRate}%";

                    serialNumberPurchaseInvoice++;
                }
                #endregion




                var transactions = debitNote.GetGeneralLedgerTransactions(database);
                var transactionLines = transactions.Where(x => x.TransactionLine != null).ToArray();
                // The serial restarts at 1, so the debit-note values in E to H sit beside the
                // invoice values on the same rows.
                int serialNumber = 1;
                foreach (var transactionLine in transactionLines.GroupBy(x => x.TransactionLine))
                {
                    var inventoryItem = database.SingleOrDefault<InventoryItem>(transactionLine.Key.GetItem());
                    var nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(transactionLine.Key.GetItem());
                    var inventoryKit = database.SingleOrDefault<InventoryKit>(transactionLine.Key.GetItem());

                    // The summed amount is negated, so a line total of -500 is written to column E
                    // as 500.
                    worksheet.Cell(serialNumber, 5).Value = transactionLine.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount) * decimal.MinusOne;
                    worksheet.Cell(serialNumber, 6).Value = transactionLine.Key.GetQty(debitNote);

                    var hsCode = "";

                    if (inventoryItem?.CustomFields != null && inventoryItem.CustomFields.ContainsKey((new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))))
                    {
                        hsCode = inventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
                    }

                    if (nonInventoryItem?.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey((new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))))
                    {
                        hsCode = nonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
                    }

                    if (inventoryKit?.CustomFields != null && inventoryKit.CustomFields.ContainsKey((new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))))
                    {
                        hsCode = inventoryKit.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
                    }

                    var newhsCode = "";
                    if (!Double.TryParse(hsCode, out double aa))
                    {
                        hsCode = "0";
                    }

                    newhsCode = hsCode;


                    var taxRate = "";

                    foreach (var transactionLineItem in transactionLine)
                    {
                        if (transactionLineItem.TaxCode != null)
                        {
                            var taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(transactionLineItem.TaxCode.Key);
                            taxRate = taxCode.Rate.ToString();
                        }
                    }

                    // These formulas mirror columns C and D, applied to column E with the debit
                    // note's own code and rate.
                    worksheet.Cell(serialNumber, 7).FormulaA1 = $"=(E{serialNumber}*{newhsCode}%)";
                    worksheet.Cell(serialNumber, 8).FormulaA1 = $"=(E{serialNumber}+G{serialNumber})*{taxRate}%";

                    serialNumber++;
                }



                // Totals go one row below the longer of the two lists. For example, 3 invoice
                // lines and 2 debit-note lines put the totals in row 4, summing rows 1 to 3.
                var row = worksheet.LastRowUsed().RowNumber() + 1;
                worksheet.Cell(row, 1).FormulaA1 = $"=SUM(A1:A{row - 1})";

                // Quantity totals in B and F get no number format, while every amount column uses
                // the pattern built above.
                worksheet.Cell(row, 1).Style.NumberFormat.Format = format;
                worksheet.Cell(row, 2).FormulaA1 = $"=SUM(B1:B{row - 1})";
                worksheet.Cell(row, 3).FormulaA1 = $"=SUM(C1:C{row - 1})";
                worksheet.Cell(row, 3).Style.NumberFormat.Format = format;
                worksheet.Cell(row, 4).FormulaA1 = $"=SUM(D1:D{row - 1})";
                worksheet.Cell(row, 4).Style.NumberFormat.Format = format;
                worksheet.Cell(row, 5).FormulaA1 = $"=SUM(E1:E{row - 1})";
                worksheet.Cell(row, 5).Style.NumberFormat.Format = format;
                worksheet.Cell(row, 6).FormulaA1 = $"=SUM(F1:F{row - 1})";
                worksheet.Cell(row, 7).FormulaA1 = $"=SUM(G1:G{row - 1})";
                worksheet.Cell(row, 7).Style.NumberFormat.Format = format;
                worksheet.Cell(row, 8).FormulaA1 = $"=SUM(H1:H{row - 1})";
                worksheet.Cell(row, 8).Style.NumberFormat.Format = format;

                var id = Guid.NewGuid();
                // The temp subfolder is created when it is missing, and each run uses a new GUID
                // file name so that concurrent requests don't share a file.
                var filePath = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
                if (!Directory.Exists(filePath))
                    Directory.CreateDirectory(filePath);
                var fileSave = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", $"{id}" + ".xlsx");
                workbook.SaveAs(fileSave);
                // The saved file is reopened, and formatted strings are read from that copy.
                var ss = new XLWorkbook(fileSave);
                var wbs = ss.Worksheet(1);
                var lastRowused = wbs.LastRowUsed().RowNumber();
                var lastColumn = wbs.LastColumnUsed().ColumnNumber();

                // Every used cell is visited, including the totals row, looking for formatted
                // values with no leading zero.
                for (var j = 1; j <= lastRowused; j++)
                {
                    for (int col = 1; col <= lastColumn; col++)
                    {
                        var SecondValue = wbs.Cell(j, col).GetFormattedString();
                        bool IsIntString = double.TryParse(SecondValue, out var a1);
                        // Only the first "." is replaced, so ".50" becomes "0.50" and "-.25"
                        // becomes "-0.25". The text must also parse as a number.
                        if (SecondValue.StartsWith(".") || SecondValue.StartsWith("-."))
                        {
                            if (IsIntString)
                            {
                                Regex regex = new Regex(Regex.Escape("."));
                                string afterReplace = regex.Replace(SecondValue, "0.", 1);

                                // Quantity columns B and F are left unchanged.
                                if (col != 2 && col != 6)
                                {
                                    wbs.Cell(j, col).Value = afterReplace;
                                    wbs.Cell(j, col).Style.NumberFormat.Format = format;
                                }
                                    
                            }

                        }
                    }
                }

                // The edited workbook is saved and reopened once more, and rowNum points at the
                // totals row that is read into the HTML.
                ss.SaveAs(fileSave);
                var newExcelFile = new XLWorkbook(fileSave);
                var worksheet1 = newExcelFile.Worksheet(1);

                var rowNum = worksheet1.LastRowUsed().RowNumber();

                // A single summary row is emitted with serial "1". The cells go in the order A, B,
                // D, C for the invoice and E, F, H, G for the debit note, so each tax column comes
                // before the item-code column.
                var excelData = $"<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{"1"}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(purchaseInvoiceRef)}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(narration)}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 1).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 2).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 4).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 3).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 5).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 6).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 8).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet1.Cell(rowNum, 7).GetFormattedString()}</td> </tr>";
                rows.Add(excelData);

                //Delete temp excel
                if (File.Exists(fileSave))
                {
                    // The temp workbook is removed once its totals have been copied into the HTML
                    // row.
                    File.Delete(fileSave);
                }

            }

            var html = "";
            // When the template file is missing, html stays empty and only the print script is
            // written.
            var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.8.html");
            
            if (File.Exists(path))
            {
                var readText = File.ReadAllText(path);
                // The arguments fill placeholders {0} to {10} in this order. Literal braces in the
                // template must therefore be doubled, or string.Format throws. The conveyance row
                // and the row markup are already HTML, so they are inserted unencoded.
                html = string.Format(readText,
                    System.Net.WebUtility.HtmlEncode(businessName),
                    System.Net.WebUtility.HtmlEncode(businessBin),
                    System.Net.WebUtility.HtmlEncode(businessAddress),
                    System.Net.WebUtility.HtmlEncode(supplierName),
                    System.Net.WebUtility.HtmlEncode(supplierBin),
                    System.Net.WebUtility.HtmlEncode(supplierAddress),
                    conveyance,
                    System.Net.WebUtility.HtmlEncode(debitNoteRef),
                    System.Net.WebUtility.HtmlEncode(debitNoteIssueDate),
                    dateTimeGeneration,
                    string.Join("", rows));
                // Script blocks in the filled template are removed, so the only script on the page
                // is the one written below.
                var regex = new Regex(@"<script[^>]*>[\s\S]*?</script>");

                html = regex.Replace(html, "");
            }           

            using (var div = Div(null, null, null, null, null, null, "mushakPrint", "padding: 30px;width: 0px;"))
            {
                Write(html);
                // The script swaps any table-cell button labelled "Print" or "মুদ্রণ" for one that
                // calls printDivMushak. That function joins the inner HTML of every
                // .htmlTemplateMushak_6_8 element with page breaks, writes it into a popup window,
                // prints it and closes the window.
                Write($"<script type=\"text/javascript\">" +
                        $"Array.from(document.querySelectorAll('td button')).forEach((element, index) => {{ " +
                        $"if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') {{ " +
                        $"element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">{Strings.PrintMushak}</button>'); " +
                        $"element.remove() " +
                        $"}} " +
                        $"}}); " +

                        $"/* print */ " +

                        $"function printDivMushak() {{ " +
                        $"var printContents = ''; " +
                        $"Array.from(document.querySelectorAll('.htmlTemplateMushak_6_8')).forEach((element, index) => {{ printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }}); " +
                        $"var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); " +
                        $"winPrint.document.write(printContents); " +
                        $"winPrint.document.close(); " +
                        $"winPrint.focus(); " +
                        $"winPrint.print(); " +
                        $"winPrint.close(); " +
                        $"}}" +
                        $"</script>");
            }
        }
    }
}
