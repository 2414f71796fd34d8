/*
 * Renders a printable tax form for one Mushak63 record by pulling business, customer and sales
 * invoice data from the file's database. Each invoice line becomes a row in a temporary ClosedXML
 * worksheet, where formulas compute amount, discount, net value, supplementary duty, VAT and line
 * total, plus a total row. The workbook is saved to a temp file, reopened to add leading zeros to
 * values shown as ".50", then reopened again to turn each row into HTML. The rows and header
 * fields fill an HTML template from the app's Data folder. A script then swaps the page's Print
 * button for one that prints the form.
 */
using ClosedXML.Excel;
using HttpFramework.Html;
using Newtonsoft.Json.Linq;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.Date;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using TwoAccountsWebdotNet.Query.SalesAndPayments;
using TwoAccountsWebdotNet.Queue;
using TwoAccountsWebdotNet.Services;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet.Model.Enums;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s
{
    /// <summary>
    /// View page for a single Mushak63 record, chosen by FileID and Key; it writes raw HTML instead
    /// of a standard layout.
    /// </summary>
    [ProtoContract]
    internal sealed class Mushak63View : NakedView<Mushak63>
    {
        /// <summary>
        /// Looks up the record by Key in the current file and returns its Reference as the page
        /// title, or null when the record can't be found.
        /// </summary>
        internal override String GetTitle()
        {
            return ApplicationData.Get(FileID).SingleOrDefault<Mushak63>((Guid?)Key)?.Reference;
        }

        /// <summary>
        /// The edit form gets the same FileID and Key, so editing works on the record shown here.
        /// </summary>
        protected override Form GetEditHandler()
        {
            return new Mushak63Form { FileID = FileID, Key = Key };
        }

        /// <summary>
        /// Builds and writes the whole form. Header strings are collected first, then line values
        /// are computed in a worksheet, then the template is filled and the print script is added.
        /// Returning early at any guard writes nothing at all.
        /// </summary>
        protected override void InnerGet3(Mushak63 o, String name)
        {
            // Without a customer and a sales invoice there is nothing to show, so the page stays
            // empty.
            if (o == null || o.Customer == null || o.SalesInvoice == null)
                return;

            BusinessDetails singleOrDefault6 = ApplicationData.Get(FileID).Single<BusinessDetails>();
            string stringUni6 = singleOrDefault6.Name ?? "";
            string stringBIN = "";
            if (singleOrDefault6.CustomFields != null)
            {
                // Custom field keys are Guids compared through their string form. Dictionary keys
                // are unique, so at most one entry matches. stringBIN stays empty when no field
                // has that key.
                foreach (KeyValuePair<Guid, string> custom in singleOrDefault6.CustomFields)
                {
                    if (custom.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        stringBIN = custom.Value.ToString();
                    }
                }
            }

            string stringBusinessAddress = singleOrDefault6.Address ?? "";

            BaseCurrency singleBaseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

            string stringCustomer = "";
            string stringBIN2 = "";
            string stringCustomerAddress = "";
            // The customer is looked up by o.Customer. If it isn't found, the name, stringBIN2 and
            // billing address all stay empty strings.
            if (ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer) != null && o.Customer != null)
            {
                Customer singleOrDefault5 = ApplicationData.Get(FileID).SingleOrDefault<Customer>((Guid?)o.Customer);
                stringCustomer = singleOrDefault5.Name ?? "";
                if (singleOrDefault5.CustomFields != null)
                {
                    foreach (KeyValuePair<Guid, string> custom in singleOrDefault5.CustomFields)
                    {
                        if (custom.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
                        {
                            stringBIN2 = custom.Value.ToString();
                        }
                    }
                }
                stringCustomerAddress = singleOrDefault5.BillingAddress ?? "";
            }

            String stringVehicle = "";
            // The vehicle row is built only when that custom field holds a non-blank value. The
            // value is HTML-encoded here because stringVehicle goes into the template without
            // further encoding.
            if (o.CustomFields != null)
            {
                foreach (KeyValuePair<Guid, string> custom in o.CustomFields)
                {
                    if (custom.Key.ToString() == "2bfa2870-95fc-4b24-aea3-b93829b00f6e")
                    {
                        if (!string.IsNullOrWhiteSpace(custom.Value.ToString()))
                        {
                            stringVehicle = String.Format("<tr>" +
                                  " <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td>" +
                                  " <td class=\"tg-zv4m\" colspan=\"7\">{0}</td>" +
                                  " <td class=\"tg-zv4m\"></td>" +
                                  " <td class=\"tg-zv4m\" colspan=\"4\"></td>" +
                                  " <td class=\"tg-zv4m\"></td>" +
                                  " </tr>", WebUtility.HtmlEncode(custom.Value.ToString()));
                        }
                    }
                }
            }
            // When there is no vehicle value, a hidden row with the same cells is used, so the
            // placeholder is still filled and the table layout doesn't change.
            if (string.IsNullOrWhiteSpace(stringVehicle))
            {
                 stringVehicle = "<tr style=\"display: none;\">" +
                                  " <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td>" +
                                  " <td class=\"tg-zv4m\" colspan=\"7\"></td>" +
                                  " <td class=\"tg-zv4m\"></td>" +
                                  " <td class=\"tg-zv4m\" colspan=\"4\"></td>" +
                                  " <td class=\"tg-zv4m\"></td>" +
                                  " </tr>";
            }

            Database applicationData1 = ApplicationData.Get(FileID);
            // Only general ledger transactions tied to a transaction line are kept. Several of
            // them can share one line, such as the item entry and its tax entry, and they are
            // grouped per line below.
            SalesInvoice salesInvoice1 = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>((Guid?)o.SalesInvoice);
            if (salesInvoice1 == null)
                return;
            GeneralLedgerTransaction[] generalLedgerTransactions = ((Transaction)salesInvoice1).GetGeneralLedgerTransactions(applicationData1);
            GeneralLedgerTransaction[] queryableGeneralLedgerTransactions = generalLedgerTransactions.Where(x => x.TransactionLine != null).ToArray();
            // An invoice with no line-backed transactions renders nothing.
            if (queryableGeneralLedgerTransactions == null || !queryableGeneralLedgerTransactions.Any())
            {
                return;
            }
            // Gives "reference — date" when the invoice has a reference, and just the date
            // otherwise. The null left part concatenates as an empty string.
            string referenceDate = (!string.IsNullOrWhiteSpace(salesInvoice1.Reference) ? salesInvoice1.Reference + " — " : null) + salesInvoice1.IssueDate.ToShortDateString();
            string creationDate = salesInvoice1.IssueDate.ToLocalShortDisplayString();
            string printedOn = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");
            List<string> rows6 = new List<string>();
            DateAndNumberFormat dateAndNumberFormat = applicationData1.Single<DateAndNumberFormat>();
            String stringExcelNumberFormat = "";
            // The stored number format is a base64 protobuf blob. Its group separator and sizes
            // are combined with the base currency's decimal places and "." as decimal separator.
            // Formatting 123456789 and replacing the digits 1-9 with # turns the result into an
            // Excel pattern. Example: 2 decimals, "," and sizes [3] give "123,456,789.00", which
            // becomes "###,###,###.00". When no format is stored, the pattern stays empty.
            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    DateAndNumberFormat.NumberFormatParts numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(memoryStream);

                    System.Globalization.NumberFormatInfo numberFormat = new System.Globalization.NumberFormatInfo();
                    numberFormat.NumberDecimalDigits = Convert.ToInt32(singleBaseCurrency.DecimalPlaces);
                    numberFormat.NumberDecimalSeparator = ".";
                    numberFormat.NumberGroupSeparator = numberFormatParts.GroupSeparator;
                    numberFormat.NumberGroupSizes = numberFormatParts.GroupSizes;
                    stringExcelNumberFormat = Regex.Replace(123456789.ToString("N", numberFormat), "[1-9]", "#");
                }
            }

            // Create a new workbook and add a worksheet
            var workbookNew = new XLWorkbook();
            var worksheet = workbookNew.Worksheets.Add("TwoAccountsWeb");
            int rowsExcel6 = 1;
            // rowsExcel6 is both the serial number and the sheet row, so data rows always run from
            // 1 without gaps.
            foreach (var line in queryableGeneralLedgerTransactions.GroupBy(x => x.TransactionLine))
            {
                // The line's item is looked up as each of the three item kinds. Whichever kind
                // resolves decides which custom field supplies vatpoint below.
                var inventoryItem6 = applicationData1.SingleOrDefault<InventoryItem>(line.Key.GetItem());
                var nonInventoryItem6 = applicationData1.SingleOrDefault<NonInventoryItem>(line.Key.GetItem());
                var kit6 = applicationData1.SingleOrDefault<InventoryKit>(line.Key.GetItem());
                worksheet.Cell($"A{rowsExcel6}").Value = rowsExcel6.ToString();
                worksheet.Cell($"B{rowsExcel6}").Value = line.Select((Func<GeneralLedgerTransaction, string>)(x => x.Item?.GetNameWithCode())).FirstOrDefault();
                worksheet.Cell($"C{rowsExcel6}").Value = line.Select((Func<GeneralLedgerTransaction, string>)(x => x.Item?.GetUnitName())).FirstOrDefault();
                worksheet.Cell($"D{rowsExcel6}").Value = line.Key.GetQty((Transaction)salesInvoice1);
                // When the quantity's string form is blank, a quantity of 1 is written instead.
                if(string.IsNullOrWhiteSpace(line.Key.GetQty((Transaction)salesInvoice1).ToString()))
                    worksheet.Cell($"D{rowsExcel6}").Value = "1";
                worksheet.Cell($"E{rowsExcel6}").Value = line.Key.GetUnitPrice((Transaction)salesInvoice1);
                // For tax-inclusive invoices, E is replaced by a formula that removes tax from the
                // price. Example: price 115 at rate 15 gives 115/(15+100)*100 = 100. The rate is
                // taken from the line's first tax transaction. With none, FirstOrDefault yields
                // null, whose string is empty, so the rate becomes "0".
                if (salesInvoice1.AmountsIncludeTax)
                {
                    string taxRateSum = line.Where(x => x.IsTaxTransaction)
                                        .Select(x => x.TaxCode?.Rate)
                                     .FirstOrDefault().ToString();
                    if (string.IsNullOrWhiteSpace(taxRateSum))
                        taxRateSum = "0";
                    worksheet.Cell($"{"E"}{rowsExcel6}").FormulaA1 = $"={line.Key.GetUnitPrice((Transaction)salesInvoice1)}/({taxRateSum}+100)*100";
                }
                // F = D × E, the line amount before discount.
                worksheet.Cell($"F{rowsExcel6}").FormulaA1 = $"=(D{rowsExcel6}*E{rowsExcel6})";
                worksheet.Cell($"F{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                // A percentage discount is computed from F. Example: F = 200 at 10 gives G = 20.
                if (salesInvoice1.Discount && salesInvoice1.GetLineDicountType() == DiscountType.Percentage)
                {
                    worksheet.Cell($"G{rowsExcel6}").FormulaA1 = $"=(F{rowsExcel6})*{line.Key.GetDiscountPercentage((Transaction)salesInvoice1)}/100";
                    worksheet.Cell($"G{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;
                }
                // An amount discount is written as a fixed value. With no discount, G stays empty
                // and the H formula treats it as 0.
                if (salesInvoice1.Discount && salesInvoice1.GetLineDicountType() == DiscountType.Amount)
                {
                    worksheet.Cell($"G{rowsExcel6}").Value = line.Key.GetDiscountAmount((Transaction)salesInvoice1);
                    worksheet.Cell($"G{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;
                }
                worksheet.Cell($"H{rowsExcel6}").FormulaA1 = $"=(F{rowsExcel6}-G{rowsExcel6})";
                worksheet.Cell($"H{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                // Each later check overwrites vatpoint from an earlier one, so the last item kind
                // that resolves with custom fields wins. If the item has no such field,
                // FirstOrDefault leaves it null.
                string vatpoint = "";
                if (inventoryItem6?.CustomFields != null)
                {
                    vatpoint = line.Where(x => x.InventoryItem?.CustomFields != null && x.InventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))).Select(x => x.InventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")]).FirstOrDefault();
                }
                if (nonInventoryItem6?.CustomFields != null)
                {
                    vatpoint = line.Where(x => x.NonInventoryItem?.CustomFields != null && x.NonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))).Select(x => x.NonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")]).FirstOrDefault();
                }
                if (kit6?.CustomFields != null)
                {
                    vatpoint = line.Where(x => x.InventoryKit?.CustomFields != null && x.InventoryKit.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))).Select(x => x.InventoryKit.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")]).FirstOrDefault();
                }
                // Anything that doesn't parse as a number, including null or empty, becomes "0".
                // The value is spliced into formulas, so it must be numeric text.
                bool decimalvatpoint = Double.TryParse(vatpoint, out double doubleDecimalVatPoint);
                if (!decimalvatpoint)
                {
                    vatpoint = "0";
                }
                worksheet.Cell($"I{rowsExcel6}").Value = vatpoint;

                // Same tax-rate lookup as the tax-inclusive price step, with the same fallback to
                // "0". It fills K and the L formula.
                string taxRateSum2 = line.Where(x => x.IsTaxTransaction)
                                        .Select(x => x.TaxCode?.Rate)
                                     .FirstOrDefault().ToString();
                if (string.IsNullOrWhiteSpace(taxRateSum2))
                    taxRateSum2 = "0";

                // J = H × I / 100, and VAT in L is charged on H plus J. Example: H = 100, I = 20,
                // K = 15 gives J = 20, L = 120 × 15 / 100 = 18 and M = 138. Both branches use the
                // same formulas. For tax-inclusive invoices the difference lies only in how E was
                // reduced.
                if (!salesInvoice1.AmountsIncludeTax)
                {
                    worksheet.Cell($"J{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6})*{vatpoint}/100";
                    worksheet.Cell($"J{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                    worksheet.Cell($"K{rowsExcel6}").Value = taxRateSum2;
                    worksheet.Cell($"L{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6}+J{rowsExcel6})*{taxRateSum2}/100";
                    worksheet.Cell($"L{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                    worksheet.Cell($"M{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6}+J{rowsExcel6}+L{rowsExcel6})";
                    worksheet.Cell($"M{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;
                }
                if (salesInvoice1.AmountsIncludeTax)
                {
                    worksheet.Cell($"J{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6}*{vatpoint})/(100)";
                    worksheet.Cell($"J{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                    worksheet.Cell($"K{rowsExcel6}").Value = taxRateSum2;
                    worksheet.Cell($"L{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6}+J{rowsExcel6})*{taxRateSum2}/(100)";
                    worksheet.Cell($"L{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;

                    worksheet.Cell($"M{rowsExcel6}").FormulaA1 = $"=(H{rowsExcel6}+J{rowsExcel6}+L{rowsExcel6})";
                    worksheet.Cell($"M{rowsExcel6}").Style.NumberFormat.Format = stringExcelNumberFormat;
                }
                rowsExcel6++;
            }


            // The total row goes directly under the last data row. Each column is summed over rows
            // 1 to the row above it.
            int lastRow6 = worksheet.LastRowUsed().RowNumber() + 1;

            // Add total row
            worksheet.Cell($"C{lastRow6}").FormulaA1 = $"=SUM(C1:C{lastRow6 - 1})";
            worksheet.Cell($"C{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"D{lastRow6}").FormulaA1 = $"=SUM(D1:D{lastRow6 - 1})";
            worksheet.Cell($"E{lastRow6}").FormulaA1 = $"=SUM(E1:E{lastRow6 - 1})";
            worksheet.Cell($"F{lastRow6}").FormulaA1 = $"=SUM(F1:F{lastRow6 - 1})";
            worksheet.Cell($"F{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"G{lastRow6}").FormulaA1 = $"=SUM(G1:G{lastRow6 - 1})";
            worksheet.Cell($"G{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"H{lastRow6}").FormulaA1 = $"=SUM(H1:H{lastRow6 - 1})";
            worksheet.Cell($"H{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"I{lastRow6}").FormulaA1 = $"=SUM(I1:I{lastRow6 - 1})";
            worksheet.Cell($"I{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"J{lastRow6}").FormulaA1 = $"=SUM(J1:J{lastRow6 - 1})";
            worksheet.Cell($"J{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"K{lastRow6}").FormulaA1 = $"=SUM(K1:K{lastRow6 - 1})";
            worksheet.Cell($"K{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"L{lastRow6}").FormulaA1 = $"=SUM(L1:L{lastRow6 - 1})";
            worksheet.Cell($"L{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;
            worksheet.Cell($"M{lastRow6}").FormulaA1 = $"=SUM(M1:M{lastRow6 - 1})";
            worksheet.Cell($"M{lastRow6}").Style.NumberFormat.Format = stringExcelNumberFormat;

            // Get the formatted string for the total
            string formattedTotalCellE = worksheet.Cell($"E{lastRow6}").GetFormattedString();
            string formattedTotalCellF = worksheet.Cell($"F{lastRow6}").GetFormattedString();
            string formattedTotalCellG = worksheet.Cell($"G{lastRow6}").GetFormattedString();
            string formattedTotalCellH = worksheet.Cell($"H{lastRow6}").GetFormattedString();
            string formattedTotalCellI = worksheet.Cell($"I{lastRow6}").GetFormattedString();
            string formattedTotalCellJ = worksheet.Cell($"J{lastRow6}").GetFormattedString();
            string formattedTotalCellK = worksheet.Cell($"K{lastRow6}").GetFormattedString();
            string formattedTotalCellL = worksheet.Cell($"L{lastRow6}").GetFormattedString();
            string formattedTotalCellM = worksheet.Cell($"M{lastRow6}").GetFormattedString();

            // A pattern starting with # shows values below 1 without a leading zero, such as
            // ".50". Replacing only the first "." (count 1) with "0." gives "0.50", or "-0.50" for
            // "-.50". The same fix repeats for each total column.
            if (formattedTotalCellE.StartsWith(".") || formattedTotalCellE.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellE, "0.", 1);
                formattedTotalCellE = result;
            }
            if (formattedTotalCellF.StartsWith(".") || formattedTotalCellF.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellF, "0.", 1);
                formattedTotalCellF = result;
            }
            if (formattedTotalCellG.StartsWith(".") || formattedTotalCellG.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellG, "0.", 1);
                formattedTotalCellG = result;
            }
            if (formattedTotalCellH.StartsWith(".") || formattedTotalCellH.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellH, "0.", 1);
                formattedTotalCellH = result;
            }
            if (formattedTotalCellI.StartsWith(".") || formattedTotalCellI.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellI, "0.", 1);
                formattedTotalCellI = result;
            }
            if (formattedTotalCellJ.StartsWith(".") || formattedTotalCellJ.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellJ, "0.", 1);
                formattedTotalCellJ = result;
            }
            if (formattedTotalCellK.StartsWith(".") || formattedTotalCellK.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellK, "0.", 1);
                formattedTotalCellK = result;
            }
            if (formattedTotalCellL.StartsWith(".") || formattedTotalCellL.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellL, "0.", 1);
                formattedTotalCellL = result;
            }
            if (formattedTotalCellM.StartsWith(".") || formattedTotalCellM.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string result = regex.Replace(formattedTotalCellM, "0.", 1);
                formattedTotalCellM = result;
            }

            // A fresh Guid file name in a subfolder of the system temp path keeps concurrent
            // requests from sharing a workbook. The folder is created on first use.
            var fileNameExcel6 = Guid.NewGuid();
            string appDataFolder6 = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
            if (!Directory.Exists(appDataFolder6))
            {
                Directory.CreateDirectory(appDataFolder6);
            }
            string filePath6 = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", fileNameExcel6.ToString() + ".xlsx");
            // Save the workbook
            workbookNew.SaveAs(filePath6);
            workbookNew.Dispose();


            if (queryableGeneralLedgerTransactions != null && queryableGeneralLedgerTransactions.Any())
            {
                // Reopens the saved file and scans every used cell. Numeric values shown with a
                // leading "." are replaced by text values that have the leading zero. The last row
                // and columns D and E (quantity and unit price) are left alone. The total row
                // already has its own fixed strings above.
                var workbookExisting = new XLWorkbook(filePath6);
                var worksheetExisting = workbookExisting.Worksheet(1);
                int lastUsedRowNo6 = worksheetExisting.LastRowUsed().RowNumber();
                int lastUsedColumnNo6 = worksheetExisting.LastColumnUsed().ColumnNumber();
                for (int rowIndex = 1; rowIndex <= lastUsedRowNo6; rowIndex++)
                {
                    for (int columnIndex = 1; columnIndex <= lastUsedColumnNo6; columnIndex++)
                    {
                        string VariableValue = worksheetExisting.Cell(rowIndex, columnIndex).GetFormattedString();
                        bool isDecimalType = Double.TryParse(VariableValue, out double doubleNoCheck);
                        if (VariableValue.StartsWith(".") || VariableValue.StartsWith("-."))
                        {
                            if (isDecimalType)
                            {
                                Regex regex = new Regex(Regex.Escape("."));
                                string result = regex.Replace(VariableValue, "0.", 1);
                                if (worksheetExisting.LastRowUsed().RowNumber() != rowIndex && columnIndex != 4 && columnIndex != 5)
                                {
                                    worksheetExisting.Cell(rowIndex, columnIndex).Value = result;
                                    worksheetExisting.Cell(rowIndex, columnIndex).Style.NumberFormat.Format = stringExcelNumberFormat;
                                }
                            }
                        }
                    }
                }
                // Saved again so the reopened workbook below reads the corrected cell values.
                workbookExisting.SaveAs(filePath6);
                workbookExisting.Dispose();
            }
            // Get row count
            var workbook = new XLWorkbook(filePath6);
            var worksheet2 = workbook.Worksheet(1);
            int dataRowCount = worksheet2.RowsUsed().Count();
            for (int i = 1; i <= dataRowCount; i++)
            {
                if (worksheet2.LastRowUsed().RowNumber() != i)
                {
                    string dataRow = $"<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{WebUtility.HtmlEncode(worksheet2.Cell(i, 1).GetFormattedString())}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{WebUtility.HtmlEncode(worksheet2.Cell(i, 2).GetFormattedString())}</td> <td class=\"tg-0pky\">{WebUtility.HtmlEncode(worksheet2.Cell(i, 3).GetFormattedString())}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 4).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 5).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 6).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 7).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 8).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 9).GetFormattedString()}%</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 10).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 11).GetFormattedString()}%</td> <td class=\"tg-0pky\">{worksheet2.Cell(i, 12).GetFormattedString()}</td> <td class=\"tg-0pky\" colspan=\"3\">{worksheet2.Cell(i, 13).GetFormattedString()}</td> </tr>";
                    rows6.Add(dataRow);
                }
                if (worksheet2.LastRowUsed().RowNumber() == i)
                {
                    // Only the quantity total is read from the sheet here. The other totals come
                    // from the leading-zero-fixed strings computed earlier.
                    string totalRow = $"<tr> <td class=\"tg-6ic8\" colspan=\"3\">Total :</td> <td class=\"tg-fymr\">{worksheet2.Cell(i, 4).GetFormattedString()}</td> <td class=\"tg-fymr\">{formattedTotalCellE}</td> <td class=\"tg-fymr\">{formattedTotalCellF}</td> <td class=\"tg-fymr\">{formattedTotalCellG}</td> <td class=\"tg-fymr\">{formattedTotalCellH}</td> <td class=\"tg-fymr\">{formattedTotalCellI}</td> <td class=\"tg-fymr\">{formattedTotalCellJ}</td> <td class=\"tg-fymr\">{formattedTotalCellK}</td> <td class=\"tg-fymr\">{formattedTotalCellL}</td> <td class=\"tg-fymr\">{formattedTotalCellM}</td> <td class=\"tg-fymr\" colspan=\"3\"></td> </tr>";
                    rows6.Add(totalRow);
                }
            }
            workbook.Dispose();
            // Delete the file
            if (File.Exists(filePath6))
            {
                File.Delete(filePath6);
            }

            string processedHtml6 = "";
            // If the template file is missing, processedHtml6 stays empty and only the print
            // script is written.
            string filePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.3.html");

            if (File.Exists(filePath))
            {
                string validatedResult = File.ReadAllText(filePath);

                // The template's placeholders {0} to {10} receive, in order: the business name,
                // stringBIN, the business address, the customer, referenceDate, stringBIN2,
                // creationDate, the customer address, printedOn, the row HTML and the vehicle row.
                // Literal braces in the template must be doubled, or String.Format throws a
                // FormatException.
                processedHtml6 = String.Format(@validatedResult, WebUtility.HtmlEncode(stringUni6), WebUtility.HtmlEncode(stringBIN), WebUtility.HtmlEncode(stringBusinessAddress), WebUtility.HtmlEncode(stringCustomer), WebUtility.HtmlEncode(referenceDate), WebUtility.HtmlEncode(stringBIN2), WebUtility.HtmlEncode(creationDate), WebUtility.HtmlEncode(stringCustomerAddress), WebUtility.HtmlEncode(printedOn), String.Join("", rows6), stringVehicle);
                // Remove <script> elements
                Regex removeScriptRegex = new Regex(@"<script[^>]*>[\s\S]*?</script>");
                processedHtml6 = removeScriptRegex.Replace(processedHtml6, "");
            }

            using (this.Div(id: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                Write(processedHtml6);

                // The script finds buttons inside table cells labelled Print, or with the
                // other-language label. It adds a button that calls printDivMushak and removes the
                // original. printDivMushak joins the inner HTML of every element with class
                // htmlTemplateMushak_6_3, adding a page break after each one. It writes the result
                // into a new window, prints it and closes the window.
                Write("<script type=\"text/javascript\">" +
                    "Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + "</button>'); element.remove() } }); " +
                    "/* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_3')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }" +
                    "</script>");
            }
        }
    }
}
