/*
 * Renders a Mushak63 record as a printable HTML form. It collects header values from the business,
 * the customer and the linked sales invoice, then builds a ClosedXML worksheet with one
 * formula-driven row per invoice line plus a totals row. The workbook is saved to a uniquely named
 * temporary .xlsx, reopened once to patch values that format with a bare leading point, reopened
 * again to read each row out as HTML, and deleted in a finally block. The rows and header values
 * fill a language-specific HTML template through string.Format, and a script swaps the page's
 * print button for one that prints only the form.
 */
using HttpFramework.Html;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Enums;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Model.DateAndNumberFormat;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak63s
{
    [ProtoContract]
    internal sealed class Mushak63View : NakedView<Mushak63>
    {
        internal override string GetTitle()
        {
            // Returns null when no Mushak63 with this Key exists in the file, or when its
            // Reference is null.
            return ApplicationData.Get(FileID).SingleOrDefault<Mushak63>(Key)?.Reference;
        }

        /// <summary>
        /// Editing opens a Mushak63Form bound to the same file and record key, so it edits the
        /// record this view shows.
        /// </summary>
        protected override Form GetEditHandler()
        {
            return new Mushak63Form()
            {
                FileID = this.FileID,
                Key = this.Key,
            };
        }

        /// <summary>
        /// Writes nothing at all, not even the container div, when the record is missing or lacks a
        /// customer or sales invoice. The same holds further down when the invoice no longer exists
        /// or has no ledger transactions tied to invoice lines.
        /// </summary>
        protected override void InnerGet3(Mushak63 o, string name)
        {
            if (o == null || !o.Customer.HasValue || !o.SalesInvoice.HasValue)
            {
                return;
            }

            var bd = ApplicationData.Get(FileID).Single<Model.BusinessDetails>();

            // Every header value defaults to an empty string, so the template placeholders never
            // receive null.
            var businessName = bd.Name ?? "";

            var businessBin = "";

            if (bd.CustomFields != null)
            {
                // Takes the business custom field stored under the fixed key as the business BIN;
                // it stays empty when that field is absent.
                foreach (var cf in bd.CustomFields)
                {
                    if (cf.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        businessBin = cf.Value.ToString();
                    }
                }
            }
            var address = bd.Address ?? "";

            var cur = ApplicationData.Get(FileID).Single<BaseCurrency>();
            var decimalPlaces = cur.DecimalPlaces.ToString();
            if (string.IsNullOrWhiteSpace(decimalPlaces))
            {
                decimalPlaces = "2";
            }

            var customerName = "";
            var customerBin = "";
            var customerAddress = "";

            // When the customer cannot be found, the name, BIN and billing address all stay empty
            // rather than stopping the render.
            if (ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer) != null && o.Customer.HasValue)
            {
                var customer = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer.Value);
                customerName = customer.Name ?? "";

                if (customer.CustomFields != null)
                {
                    foreach (var cf in customer.CustomFields)
                    {
                        // Same lookup as for the business, but against the customer's own fixed
                        // custom-field key.
                        if (cf.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
                        {
                            customerBin = cf.Value.ToString();
                        }
                    }
                }
                customerAddress = customer.BillingAddress ?? "";
            }

            var vehicle_Type_and_No = "";

            if (o.CustomFields != null)
            {
                foreach (var cF in o.CustomFields)
                {
                    // A blank value counts as absent, so the vehicle row is only filled when real
                    // text is present; the value is HTML-encoded before it goes into markup.
                    if (cF.Key.ToString() == "2bfa2870-95fc-4b24-aea3-b93829b00f6e" && !string.IsNullOrWhiteSpace(cF.Value.ToString()))
                    {
                        vehicle_Type_and_No = string.Format("<tr> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"7\">{0}</td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"4\"></td> <td class=\"tg-zv4m\"></td> </tr>", HttpUtility.HtmlEncode(cF.Value.ToString()));
                    }
                }
            }
            // With no value, a hidden row of the same layout is used instead, so the template's
            // vehicle placeholder is always filled and the table columns stay aligned.
            if (string.IsNullOrWhiteSpace(vehicle_Type_and_No)) { vehicle_Type_and_No = "<tr style=\"display: none;\"> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"7\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"4\"></td> <td class=\"tg-zv4m\"></td> </tr>"; }


            var applicationData = ApplicationData.Get(FileID);
            var salesInvoice = ApplicationData.Get(FileID).SingleOrDefault<SalesInvoice>(o.SalesInvoice);
            if (salesInvoice == null) { return; }
            var generalLedger = salesInvoice.GetGeneralLedgerTransactions(applicationData);
            // Only ledger transactions attached to an invoice line are kept, because the grouping
            // below builds one row per line; with none left there is nothing to tabulate.
            var generalLedgerTransactions = generalLedger.Where(x => x.TransactionLine != null).ToArray();
            if (generalLedgerTransactions == null || !generalLedgerTransactions.Any()) { return; }

            // Example: Reference "INV-7" gives "INV-7 — " followed by the short issue date; a
            // blank reference gives only the date, because concatenating null adds nothing.
            var invoiceNumber = (!string.IsNullOrWhiteSpace(salesInvoice.Reference) ? $"{salesInvoice.Reference} — " : null) + (salesInvoice.IssueDate.ToShortDateString());
            var issueDate = salesInvoice.IssueDate.ToLocalShortDisplayString();

            // The print time comes from the server's local clock and the current culture's day and
            // month names.
            var tTime = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");


            List<string> mushak63List = new List<string>();
            var mushakFormApplication = ApplicationData.Get(FileID).OfType<Mushak63>().ToArray();

            var dateFormat = applicationData.Single<DateAndNumberFormat>();
            var numberFormatTemplate = "";
            // With no stored number format the template stays empty, and the cells below keep
            // ClosedXML's default display.
            if (!string.IsNullOrWhiteSpace(dateFormat.NumberFormat))
            {
                using (var m = new MemoryStream(Convert.FromBase64String(dateFormat.NumberFormat)))
                {
                    // The stored format is a Base64 protobuf blob holding the group separator and
                    // group sizes.
                    var nfp = Serializer.Deserialize<NumberFormatParts>(m);

                    var numberFormatInfo = new NumberFormatInfo();
                    numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(cur.DecimalPlaces);
                    numberFormatInfo.NumberDecimalSeparator = ".";
                    numberFormatInfo.NumberGroupSeparator = nfp.GroupSeparator;
                    numberFormatInfo.NumberGroupSizes = nfp.GroupSizes;

                    // Turns a sample number into an Excel format mask by replacing every nonzero
                    // digit with #. Example: 2 decimal places, separator "," and sizes {3} give
                    // "123,456,789.00", which becomes "###,###,###.00"; sizes {3,2} give
                    // "##,##,##,###.00". Because the integer part uses # placeholders, 0.5 shows
                    // as ".50", which the leading-point fixes below repair.
                    numberFormatTemplate = Regex.Replace((123456789.0).ToString("N", numberFormatInfo), "[1-9]", "#");
                }
            }

            var linesSummery2 = new List<string>();
            // Worksheet columns: 1 row number, 2 item, 3 unit, 4 quantity, 5 net unit price, 6
            // value, 7 discount, 8 value after discount, 9 tariff rate, 10 tariff amount, 11 tax
            // rate, 12 tax amount, 13 line total.
            var package2 = new ClosedXML.Excel.XLWorkbook();
            var worksheet2 = package2.Worksheets.Add("LanlaToWeb");

            int rowA2 = 1;
            // Each invoice line can produce several ledger transactions, such as its income and
            // tax postings, so they are grouped by line to emit one worksheet row per line.
            foreach (var txLines in generalLedgerTransactions.GroupBy(x => x.TransactionLine))
            {
                // The line's item is looked up as each of the three item kinds, and only the
                // matching kind yields a record; that choice decides which tariff custom field is
                // read below.
                var inventoryItem = applicationData.SingleOrDefault<InventoryItem>(txLines.Key.GetItem());
                var nonInventoryItem = applicationData.SingleOrDefault<NonInventoryItem>(txLines.Key.GetItem());
                var inventoryKit = applicationData.SingleOrDefault<InventoryKit>(txLines.Key.GetItem());

                worksheet2.Cell(rowA2, 1).Value = rowA2.ToString();
                worksheet2.Cell(rowA2, 2).Value = txLines.Select(x => x.Item?.GetNameWithCode()).FirstOrDefault();
                worksheet2.Cell(rowA2, 3).Value = txLines.Select(x => x.Item?.GetUnitName()).FirstOrDefault();
                worksheet2.Cell(rowA2, 4).Value = txLines.Key.GetQty(salesInvoice);
                // When the quantity's text form is blank, column 4 falls back to 1.
                if (string.IsNullOrWhiteSpace(txLines.Key.GetQty(salesInvoice).ToString()))
                {
                    worksheet2.Cell(rowA2, 4).Value = "1";
                }

                worksheet2.Cell(rowA2, 5).Value = txLines.Key.GetUnitPrice(salesInvoice);

                // For tax-inclusive invoices the unit price is replaced by a formula that strips
                // the tax. Example: price 115 at rate 15 gives =115/(15+100)*100 = 100. Without a
                // tax transaction the rate is 0 and the price passes through unchanged.
                if (salesInvoice.AmountsIncludeTax)
                {
                    var taxrate = txLines.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();
                    var txCode = txLines.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode).FirstOrDefault();
                    taxrate = txCode?.GetTaxRateMushak().ToString() ?? "0";
                    if (string.IsNullOrWhiteSpace(taxrate)) { taxrate = "0"; }
                    worksheet2.Cell(rowA2, 5).FormulaA1 = string.Format("={0}/({1}+100)*100", txLines.Key.GetUnitPrice(salesInvoice), taxrate);
                }

                // Row references are 1-based and match rowA2, so a row's formulas only read cells
                // in that same row.
                worksheet2.Cell(rowA2, 6).FormulaA1 = string.Format("=(D{0}*E{1})", rowA2, rowA2);
                worksheet2.Cell(rowA2, 6).Style.NumberFormat.Format = numberFormatTemplate;

                // A percentage discount is computed from column F; an amount discount is copied as
                // is. With no discount, G stays empty and Excel treats it as 0 in H.
                if (salesInvoice.Discount)
                {
                    if (salesInvoice.GetLineDicountType() == DiscountType.Percentage)
                    {
                        worksheet2.Cell(rowA2, 7).FormulaA1 = string.Format("=(F{0})*{1}/100", rowA2, txLines.Key.GetDiscountPercentage(salesInvoice));
                        worksheet2.Cell(rowA2, 7).Style.NumberFormat.Format = numberFormatTemplate;
                    }
                }

                if (salesInvoice.Discount)
                {
                    if (salesInvoice.GetLineDicountType() == DiscountType.Amount)
                    {
                        worksheet2.Cell(rowA2, 7).Value = txLines.Key.GetDiscountAmount(salesInvoice);
                        worksheet2.Cell(rowA2, 7).Style.NumberFormat.Format = numberFormatTemplate;
                    }
                }

                worksheet2.Cell(rowA2, 8).FormulaA1 = string.Format("=(F{0}-G{1})", rowA2, rowA2);
                worksheet2.Cell(rowA2, 8).Style.NumberFormat.Format = numberFormatTemplate;

                var mushakTariff = "";
                if (inventoryItem?.CustomFields != null)
                {
                    // Reads the tariff from the item's custom field under its kind-specific key; a
                    // later matching kind overwrites an earlier one.
                    mushakTariff = txLines.Where(x => x.InventoryItem?.CustomFields != null && x.InventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))).Select(x => x.InventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")]).FirstOrDefault();
                }

                if (nonInventoryItem?.CustomFields != null)
                {
                    mushakTariff = txLines.Where(x => x.NonInventoryItem?.CustomFields != null && x.NonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))).Select(x => x.NonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")]).FirstOrDefault();
                }

                if (inventoryKit?.CustomFields != null)
                {
                    mushakTariff = txLines.Where(x => x.InventoryKit?.CustomFields != null && x.InventoryKit.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))).Select(x => x.InventoryKit.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")]).FirstOrDefault();
                }

                // A missing or non-numeric tariff becomes "0", so the formulas in columns 10 and
                // 12 never receive an empty operand.
                bool tbTariff = double.TryParse(mushakTariff, out double doubleResult);
                if (!tbTariff)
                {
                    mushakTariff = "0";
                }

                worksheet2.Cell(rowA2, 9).Value = mushakTariff;

                // The tax rate comes from the line's first tax transaction through
                // GetTaxRateMushak and defaults to "0" when the line has no tax code.
                var rate = txLines.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();
                var txCode2 = txLines.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode).FirstOrDefault();
                rate = txCode2?.GetTaxRateMushak().ToString() ?? "0";
                if (string.IsNullOrWhiteSpace(rate)) { rate = "0"; }

                // Example for a tax-exclusive line: H 180 with tariff 5 gives J = 9; rate 15 gives
                // L = (180+9)*15/100 = 28.35; M = 180+9+28.35 = 217.35. Tax is therefore charged
                // on the value plus the tariff.
                if (!salesInvoice.AmountsIncludeTax)
                {
                    worksheet2.Cell(rowA2, 10).FormulaA1 = string.Format("=(H{0})*{1}/100", rowA2, mushakTariff);
                    worksheet2.Cell(rowA2, 10).Style.NumberFormat.Format = numberFormatTemplate;

                    worksheet2.Cell(rowA2, 11).Value = rate;

                    worksheet2.Cell(rowA2, 12).FormulaA1 = string.Format("=(H{0}+J{1})*{2}/100", rowA2, rowA2, rate);
                    worksheet2.Cell(rowA2, 12).Style.NumberFormat.Format = numberFormatTemplate;

                    worksheet2.Cell(rowA2, 13).FormulaA1 = string.Format("=(H{0}+J{1}+L{2})", rowA2, rowA2, rowA2);
                    worksheet2.Cell(rowA2, 13).Style.NumberFormat.Format = numberFormatTemplate;


                }

                // Tax-inclusive lines use the same chain, because column 5 was already reduced to
                // the net price above.
                if (salesInvoice.AmountsIncludeTax)
                {
                    worksheet2.Cell(rowA2, 10).FormulaA1 = string.Format("=(H{0}*{1})/(100)", rowA2, mushakTariff, mushakTariff);
                    worksheet2.Cell(rowA2, 10).Style.NumberFormat.Format = numberFormatTemplate;

                    worksheet2.Cell(rowA2, 11).Value = rate;

                    worksheet2.Cell(rowA2, 12).FormulaA1 = string.Format("=(H{0}+J{1})*{2}/(100)", rowA2, rowA2, rate, rate);
                    worksheet2.Cell(rowA2, 12).Style.NumberFormat.Format = numberFormatTemplate;

                    worksheet2.Cell(rowA2, 13).FormulaA1 = string.Format("=(H{0}+J{1}+L{2})", rowA2, rowA2, rowA2);
                    worksheet2.Cell(rowA2, 13).Style.NumberFormat.Format = numberFormatTemplate;
                }

                rowA2++;
            }

            // At least one line row exists, since the empty case returned earlier, so LastRowUsed
            // is never null here and last2 equals the row just after the last line.
            var last2 = worksheet2.LastRowUsed().RowNumber() + 1;

            // The totals row sums every line row for each column from 3 to 13.
            worksheet2.Cell(last2, 3).FormulaA1 = string.Format("=SUM(C1:C{0})", last2 - 1);
            worksheet2.Cell(last2, 3).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 4).FormulaA1 = string.Format("=SUM(D1:D{0})", last2 - 1);
            worksheet2.Cell(last2, 5).FormulaA1 = string.Format("=SUM(E1:E{0})", last2 - 1);

            worksheet2.Cell(last2, 6).FormulaA1 = string.Format("=SUM(F1:F{0})", last2 - 1);
            worksheet2.Cell(last2, 6).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 7).FormulaA1 = string.Format("=SUM(G1:G{0})", last2 - 1);
            worksheet2.Cell(last2, 7).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 8).FormulaA1 = string.Format("=SUM(H1:H{0})", last2 - 1);
            worksheet2.Cell(last2, 8).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 9).FormulaA1 = string.Format("=SUM(I1:I{0})", last2 - 1);
            worksheet2.Cell(last2, 9).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 10).FormulaA1 = string.Format("=SUM(J1:J{0})", last2 - 1);
            worksheet2.Cell(last2, 10).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 11).FormulaA1 = string.Format("=SUM(K1:K{0})", last2 - 1);
            worksheet2.Cell(last2, 11).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 12).FormulaA1 = string.Format("=SUM(L1:L{0})", last2 - 1);
            worksheet2.Cell(last2, 12).Style.NumberFormat.Format = numberFormatTemplate;

            worksheet2.Cell(last2, 13).FormulaA1 = string.Format("=SUM(M1:M{0})", last2 - 1);
            worksheet2.Cell(last2, 13).Style.NumberFormat.Format = numberFormatTemplate;




            // ClosedXML evaluates the total formulas here and returns them as formatted text;
            // these strings later fill the HTML totals row directly.
            var col5_worksheet2 = worksheet2.Cell(last2, 5).GetFormattedString();
            var col6_worksheet2 = worksheet2.Cell(last2, 6).GetFormattedString();
            var col7_worksheet2 = worksheet2.Cell(last2, 7).GetFormattedString();
            var col8_worksheet2 = worksheet2.Cell(last2, 8).GetFormattedString();
            var col9_worksheet2 = worksheet2.Cell(last2, 9).GetFormattedString();
            var col10_worksheet2 = worksheet2.Cell(last2, 10).GetFormattedString();
            var col11_worksheet2 = worksheet2.Cell(last2, 11).GetFormattedString();
            var col12_worksheet2 = worksheet2.Cell(last2, 12).GetFormattedString();
            var col13_worksheet2 = worksheet2.Cell(last2, 13).GetFormattedString();

            // Only the first point is replaced, so ".75" becomes "0.75" and "-.50" becomes
            // "-0.50". Each total column gets the same repair.
            if (col5_worksheet2.StartsWith(".") || col5_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col5_worksheet2, "0.", 1);
                col5_worksheet2 = col52;
            }
            if (col6_worksheet2.StartsWith(".") || col6_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col6_worksheet2, "0.", 1);
                col6_worksheet2 = col52;
            }
            if (col7_worksheet2.StartsWith(".") || col7_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col7_worksheet2, "0.", 1);
                col7_worksheet2 = col52;
            }
            if (col8_worksheet2.StartsWith(".") || col8_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col8_worksheet2, "0.", 1);
                col8_worksheet2 = col52;
            }
            if (col9_worksheet2.StartsWith(".") || col9_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col9_worksheet2, "0.", 1);
                col9_worksheet2 = col52;
            }
            if (col10_worksheet2.StartsWith(".") || col10_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col10_worksheet2, "0.", 1);
                col10_worksheet2 = col52;
            }
            if (col11_worksheet2.StartsWith(".") || col11_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col11_worksheet2, "0.", 1);
                col11_worksheet2 = col52;
            }
            if (col12_worksheet2.StartsWith(".") || col12_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col12_worksheet2, "0.", 1);
                col12_worksheet2 = col52;
            }
            if (col13_worksheet2.StartsWith(".") || col13_worksheet2.StartsWith("-."))
            {
                Regex rx = new Regex(Regex.Escape("."));
                var col52 = rx.Replace(col13_worksheet2, "0.", 1);
                col13_worksheet2 = col52;
            }



            // A fresh GUID file name keeps concurrent renders from writing to the same temporary
            // workbook.
            var guidId = Guid.NewGuid();

            string path = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");

            if (!Directory.Exists(path)) { Directory.CreateDirectory(path); }

            var file = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", guidId.ToString() + ".xlsx");
            try
            {
            // The workbook round-trips through disk, so the passes below read it back from the
            // saved file.
            package2.SaveAs(file);


            //Workbook part

            if (generalLedgerTransactions != null && generalLedgerTransactions.Any())
            {
                // This pass rewrites formatted values that start with a bare point, again
                // prefixing "0". It skips the totals row, which is rendered from the strings
                // captured above, and columns 4 and 5.
                var package_Financial = new ClosedXML.Excel.XLWorkbook(file);
                var worksheet_Financial = package_Financial.Worksheet(1);
                int row_count_Financial = worksheet_Financial.LastRowUsed().RowNumber();
                int col_count_Financial = worksheet_Financial.LastColumnUsed().ColumnNumber();

                for (int i = 1; i <= row_count_Financial; i++)
                {

                    for (int j = 1; j <= col_count_Financial; j++)
                    {
                        var curCellValueString = worksheet_Financial.Cell(i, j).GetFormattedString();
                        // Only text that parses as a number is rewritten, so labels that happen to
                        // start with a point are left alone.
                        bool curCellValueConvert = double.TryParse(curCellValueString, out double curCellValueDouble);

                        if (curCellValueString.StartsWith(".") || curCellValueString.StartsWith("-."))
                        {
                            if (curCellValueConvert)
                            {
                                Regex rx = new Regex(Regex.Escape("."));
                                var replaceResult = rx.Replace(curCellValueString, "0.", 1);
                                if (worksheet_Financial.LastRowUsed().RowNumber() != i && j != 4 && j != 5)
                                {
                                    {
                                        // Writing the repaired text replaces the cell's formula,
                                        // so the cell keeps that value from now on.
                                        worksheet_Financial.Cell(i, j).Value = replaceResult;
                                        worksheet_Financial.Cell(i, j).Style.NumberFormat.Format = numberFormatTemplate;
                                    }
                                }
                            }
                        }
                    }
                }
                // The patched copy overwrites the same temporary file, which is then reopened for
                // reading.
                package_Financial.SaveAs(file);
                package_Financial.Dispose();
            }

            //Read excel row by row and add tr to body
            var package = new ClosedXML.Excel.XLWorkbook(file);
            // The rows in use run from 1 to the totals row without gaps, so the count of used rows
            // also gives the last row number.
            var worksheet = package.Worksheet(1);
            int row_count = worksheet.RowsUsed().Count();
            int col_count = worksheet.LastColumnUsed().ColumnNumber();

            for (int i = 1; i <= row_count; i++)
            {
                // Every row except the last becomes an item row. Columns 2, 3 and 11 are
                // HTML-encoded, and columns 9 and 11 get a "%" suffix because they hold rates.
                if (worksheet.LastRowUsed().RowNumber() != i)
                {
                    var tr = string.Format("<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{0}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{1}</td> <td class=\"tg-0pky\">{2}</td> <td class=\"tg-0pky\">{3}</td> <td class=\"tg-0pky\">{4}</td> <td class=\"tg-0pky\">{5}</td> <td class=\"tg-0pky\">{6}</td> <td class=\"tg-0pky\">{7}</td> <td class=\"tg-0pky\">{8}%</td> <td class=\"tg-0pky\">{9}</td> <td class=\"tg-0pky\">{10}%</td> <td class=\"tg-0pky\">{11}</td> <td class=\"tg-0pky\" colspan=\"3\">{12}</td> </tr>",
                        worksheet.Cell(i, 1).GetFormattedString(),
                        HttpUtility.HtmlEncode(worksheet.Cell(i, 2).GetFormattedString()),
                        HttpUtility.HtmlEncode(worksheet.Cell(i, 3).GetFormattedString()),
                        worksheet.Cell(i, 4).GetFormattedString(),
                        worksheet.Cell(i, 5).GetFormattedString(),
                        worksheet.Cell(i, 6).GetFormattedString(),
                        worksheet.Cell(i, 7).GetFormattedString(),
                        worksheet.Cell(i, 8).GetFormattedString(),
                        worksheet.Cell(i, 9).GetFormattedString(),
                        worksheet.Cell(i, 10).GetFormattedString(),
                        HttpUtility.HtmlEncode(worksheet.Cell(i, 11).GetFormattedString()),
                        worksheet.Cell(i, 12).GetFormattedString(),
                        worksheet.Cell(i, 13).GetFormattedString());

                    mushak63List.Add(tr);
                }
                // The last used row is the totals row. Its quantity comes from the reopened sheet
                // and columns 5 to 13 from the strings captured before saving; the label cell
                // spans the first three columns, so the column 3 sum is not shown.
                if (worksheet.LastRowUsed().RowNumber() == i)
                {
                    var tr = string.Format("<tr> <td class=\"tg-6ic8\" colspan=\"3\">Total :</td> <td class=\"tg-fymr\">{0}</td> <td class=\"tg-fymr\">{1}</td> <td class=\"tg-fymr\">{2}</td> <td class=\"tg-fymr\">{3}</td> <td class=\"tg-fymr\">{4}</td> <td class=\"tg-fymr\">{5}</td> <td class=\"tg-fymr\">{6}</td> <td class=\"tg-fymr\">{7}</td> <td class=\"tg-fymr\">{8}</td> <td class=\"tg-fymr\" colspan=\"3\">{9}</td> </tr>",
                        worksheet.Cell(i, 4).GetFormattedString(),
                        col5_worksheet2,
                        col6_worksheet2,
                        col7_worksheet2,
                        col8_worksheet2,
                        col9_worksheet2,
                        col10_worksheet2,
                        col11_worksheet2,
                        col12_worksheet2,
                        col13_worksheet2);

                    mushak63List.Add(tr);
                }
            }
            package.Dispose();
            }
            finally
            {
            // Runs even when saving or reading fails, so the first workbook is released and the
            // temporary file is removed.
            package2.Dispose();

            //Deleting file after row by row read
            if (File.Exists(file))
            {
                File.Delete(file);
            }
            }


            var bodyContent_inTemplate = "";

            // English is the default template; the Bengali template is used only when the current
            // language is "bn". If the chosen file does not exist, an empty body is written.
            var templatePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.3_en.html");
            if (Languages.GetLanguage() == "bn")
            {
                templatePath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.3_bn.html");
            }
            if (File.Exists(templatePath))
            {
                string readText_HTML = System.IO.File.ReadAllText(templatePath);

                // Placeholders {0} to {10} receive, in order, business name, BIN, address,
                // customer name, invoice number, customer BIN, issue date, customer address, print
                // time, the joined table rows and the vehicle row. Any literal braces in the
                // template must be doubled, or string.Format throws.
                bodyContent_inTemplate = string.Format(readText_HTML,
                    HttpUtility.HtmlEncode(businessName),
                    HttpUtility.HtmlEncode(businessBin),
                    HttpUtility.HtmlEncode(address),
                    HttpUtility.HtmlEncode(customerName),
                    HttpUtility.HtmlEncode(invoiceNumber),
                    HttpUtility.HtmlEncode(customerBin),
                    HttpUtility.HtmlEncode(issueDate),
                    HttpUtility.HtmlEncode(customerAddress),
                    HttpUtility.HtmlEncode(tTime),
                    string.Join("", mushak63List),
                    vehicle_Type_and_No
                    );

                // Removes every script element from the filled template, so the only script on the
                // page is the one written below.
                Regex rgx = new Regex(@"<script[^>]*>[\s\S]*?</script>");
                bodyContent_inTemplate = rgx.Replace(bodyContent_inTemplate, "");
            }

            // The container's class lets SendEmail find the rendered form.
            using (var div = Div(@class: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                // The body is written raw because the header values and free-text cells were
                // encoded before insertion.
                Write(bodyContent_inTemplate);
                // Swaps any table-cell button labelled Print, in English or Bengali, for a button
                // that calls printDivMushak. That function joins the inner HTML of every element
                // with class htmlTemplateMushak_6_3, adding a page break after each one, then
                // prints the result from a new window and closes it.
                Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_3')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
