/*
 * Renders a Mushak65 record that is linked to an inventory transfer as a printable HTML document.
 * A temporary Excel workbook gets one row per transfer line, with formula-based value and tax, and
 * a totals row beneath them. The workbook is saved to the temp folder, then reloaded so that
 * values starting with a bare decimal point get a leading zero. The formatted cell text is then
 * read back into HTML table rows, and the temporary file is deleted. The rows, the business
 * details and the transfer details fill an English or Bengali template. The output ends with
 * client script that swaps the page's Print button for a Mushak print button.
 */
using System.Linq;
using System.Net.Http;
using HttpFramework;
using HttpFramework.Html;
using Microsoft.Extensions.Primitives;
using ProtoBuf;
using System.Text.RegularExpressions;
using System.IO;
using System;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using ClosedXML.Excel;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Globalization;
using System.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak65s
{
    using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;
    [ProtoContract]
    internal sealed class Mushak65View : NakedView<Mushak65>
    {
        internal override string GetTitle()
        {
            // The title is the record's reference, or null when the record is not found.
            return ApplicationData.Get(FileID).SingleOrDefault<Mushak65>(Key)?.Reference;
        }

        protected override Form GetEditHandler()
        {
            return new Mushak65Form
            {
                FileID = FileID,
                Key = Key,
            };
        }

        /// <summary>
        /// This pattern is non-greedy and case-sensitive, so it removes each lowercase script block
        /// separately. It is applied to the filled template before this handler's own script is
        /// appended.
        /// </summary>
        static readonly Regex s_regexScript = new Regex(@"<script[^>]*>[\s\S]*?</script>");

        private static string HtmlText(string value)
        {
            return System.Net.WebUtility.HtmlEncode(value);
        }

        protected override void InnerGet3(Mushak65 o, string name)
        {
            // Nothing is written when there is no record or the record is not tied to an inventory
            // transfer.
            if(o == null)
                return;

            if(!o.InventoryTransfer.HasValue)
                return;

            var businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();
            string businessName = $"{businessDetails.Name ?? ""}";
            string businessBin = "";
            string businessAddress = $"{businessDetails.Address ?? ""}";

            // The BIN comes from the business custom field with this fixed key. It stays empty
            // when no such field exists, and if several match, the last one wins.
            if(businessDetails.CustomFields != null)
            {
                foreach(var customField in businessDetails.CustomFields)
                {
                    if(customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                        businessBin = customField.Value.ToString();
                }
            }

            var database = ApplicationData.Get(FileID);
            var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
            string quantityDecimals = baseCurrency.DecimalPlaces.ToString();
            if(string.IsNullOrWhiteSpace(quantityDecimals))
                quantityDecimals = "2";
            var dateAndNumberFormat = database.Single<DateAndNumberFormat>();
            string numberFormat = "";
            // Without a stored number format, numberFormat stays empty and the cells keep the
            // default Excel formatting.
            if(!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                // The stored format is base64-encoded protobuf NumberFormatParts, which supplies
                // the group separator and group sizes. The decimal separator is always ".".
                using ( MemoryStream ms = new MemoryStream( Convert.FromBase64String(dateAndNumberFormat.NumberFormat) ) )
                {
                    DateAndNumberFormat.NumberFormatParts nfp = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>( ms );
                    var numberDecimalSeparator = ".";
                    var numberGroupSeparator = nfp.GroupSeparator;
                    var numberGroupSizes = nfp.GroupSizes;
                    NumberFormatInfo numberFmtInfo = new NumberFormatInfo();
                    numberFmtInfo.NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces);
                    numberFmtInfo.NumberDecimalSeparator = numberDecimalSeparator;
                    numberFmtInfo.NumberGroupSeparator = numberGroupSeparator;
                    numberFmtInfo.NumberGroupSizes = numberGroupSizes;
                    // For example, group separator ",", group sizes {3} and 2 decimals format
                    // 123456789 as "123,456,789.00". Replacing the digits 1–9 with # then gives
                    // the Excel pattern "###,###,###.00".
                    numberFormat = Regex.Replace(123456789.ToString("N", numberFmtInfo), "[1-9]", "#");
                }
            }

            // Mushak 6.5 Excel Export
            List<string> mushak65Rows = new List<string>();
            XLWorkbook workbook = new XLWorkbook();
            var worksheet = workbook.Worksheets.Add("TwoAccountsWeb");

            InventoryTransfer transfer = ApplicationData.Get(FileID).SingleOrDefault<InventoryTransfer>(o.InventoryTransfer.Value);
            // The label is the reference, an em dash and the short date, or only the date when the
            // reference is blank.
            string inventoryTransferRef = $"{(!string.IsNullOrWhiteSpace(transfer.Reference) ? transfer.Reference + " — " : null)}{transfer.Date.ToShortDateString()}";
            string inventoryTransferDate = transfer.Date.ToLocalShortDisplayString();
            // This uses a 12-hour clock with an AM/PM designator, taken from the server's local
            // time.
            string inventoryTransferCurrentDateTime = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");
            
            string fromInventoryLocation = ApplicationData.Get(FileID).SingleOrDefault<InventoryLocation>(transfer.InventoryLocation)?.Name;
            string toInventoryLocation = ApplicationData.Get(FileID).SingleOrDefault<InventoryLocation>(transfer.ToInventoryLocation)?.Name;

            // The row counter doubles as the serial number written in column 1 and as the Excel
            // row index.
            int row = 1;
            foreach (var transferLine in transfer.Lines)
            {
                var item = ApplicationData.Get(FileID).SingleOrDefault<InventoryItem>(transferLine.Item);
                worksheet.Cell(row, 1).Value = (XLCellValue)row.ToString();
                worksheet.Cell(row, 2).Value = (XLCellValue)(item?.NameWithCode + " (" + item?.UnitName + ")");
                worksheet.Cell(row, 3).Value = (XLCellValue)transferLine.Qty;
                string salesUnitPrice = "";
                string taxRate = "";
                // The price and tax rate are spliced into formula text, so invariant culture keeps
                // "." as the decimal point inside the formula.
                if (item.HasDefaultSalesUnitPrice)
                {
                    salesUnitPrice = item.DefaultSalesUnitPrice.ToString(CultureInfo.InvariantCulture);
                }
                if(item.HasDefaultTaxCode)
                {
                    if(item.DefaultTaxCode.HasValue)
                    {
                        var taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(item.DefaultTaxCode);
                        taxRate = taxCode.GetTaxRateMushak().ToString();
                    }
                }
                
                // Column D is quantity times the default sales price, so "=C2*12.5" gives 37.5 for
                // quantity 3. Column E is D times the rate over 100, so 37.5 at rate 15 gives
                // 5.625.
                worksheet.Cell(row, 4).FormulaA1 = $"=C{row}*{salesUnitPrice}";
                worksheet.Cell(row, 4).Style.NumberFormat.Format = numberFormat;
                worksheet.Cell(row, 5).FormulaA1 = $"=(D{row}*{taxRate})/100";
                worksheet.Cell(row, 5).Style.NumberFormat.Format = numberFormat;                
                if (!string.IsNullOrWhiteSpace(transferLine.LineDescription))
                {
                    worksheet.Cell(row, 6).Value = (XLCellValue)transferLine.LineDescription.ToString();
                }              
                row++;
            }

            // The totals row goes one below the last used row. With three lines it is row 4, and
            // the sums cover rows 1–3.
            int totalRow = worksheet.LastRowUsed().RowNumber() + 1;
            worksheet.Cell(totalRow , 3).FormulaA1 = $"=SUM(C1:C{totalRow - 1})";
            worksheet.Cell(totalRow, 4).FormulaA1 = $"=SUM(D1:D{totalRow - 1})";
            worksheet.Cell(totalRow, 4).Style.NumberFormat.Format = numberFormat;
            worksheet.Cell(totalRow, 5).FormulaA1 = $"=SUM(E1:E{totalRow - 1})";
            worksheet.Cell(totalRow, 5).Style.NumberFormat.Format = numberFormat;
            
            // The total quantity is captured as formatted text. A leading dot gets a zero only on
            // its first occurrence, so ".5" becomes "0.5" and "-.5" becomes "-0.5".
            string totalQty = worksheet.Cell(totalRow, 3).GetFormattedString();
            if (totalQty.StartsWith(".") || totalQty.StartsWith("-."))
            {
                Regex dot = new Regex(Regex.Escape("."));
                string newText = dot.Replace(totalQty, "0.", 1);
                totalQty = newText;
            }
            
            // Save to temp folder
            Guid webFileCode = System.Guid.NewGuid();
            string webFileFolder = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
            if (!Directory.Exists(webFileFolder))
            {
                Directory.CreateDirectory(webFileFolder);
            }
            // A fresh GUID file name keeps concurrent renders from overwriting each other's
            // workbook.
            string sourceFile = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", webFileCode + ".xlsx");
            workbook.SaveAs(sourceFile);
            
            // Add a leading zero to numeric values that start with a decimal point
            if(transfer.Lines?.Any() == true)
            {
                // The saved workbook is reopened so that formatted values are available. Any cell
                // whose text parses as a number and starts with "." or "-." is overwritten with
                // the zero-prefixed text, which replaces its formula with a plain value.
                var wb = new XLWorkbook(sourceFile);
                var ws = wb.Worksheet(1);
                long lastRowXLS = ws.LastRowUsed().RowNumber();
                int lastColumnXLS = ws.LastColumnUsed().ColumnNumber();

                for(int i=1; i <= lastRowXLS; i++)
                {
                    for (int j=1; j <= lastColumnXLS; j++)
                    {
                        string cellVal = ws.Cell(i, j).GetFormattedString();
                        Double cellInDouble;
                        bool isParsableNumber = Double.TryParse(cellVal, out cellInDouble);
                        if(cellVal.StartsWith(".") || cellVal.StartsWith("-."))
                        {
                            if(isParsableNumber)
                            {
                                Regex dot = new Regex(Regex.Escape("."));
                                string replacedValue = dot.Replace(cellVal, "0.", 1);
                                // The totals row is skipped so its SUM formulas survive. Column 3
                                // (quantity) is skipped too.
                                if(ws.LastRowUsed().RowNumber() != i && j != 3)
                                {
                                    ws.Cell(i, j).Value = (XLCellValue)replacedValue;
                                    ws.Cell(i, j).Style.NumberFormat.Format = numberFormat;
                                }
                            }
                        }
                    }
                }
                wb.SaveAs(sourceFile);
            }
            
            // Open & load the saved Excel file
            var workbookForRead = new XLWorkbook(sourceFile);
            var worksheetForRead = workbookForRead.Worksheet(1);
            // Every line row has column 1 filled and the totals row has column 3 filled, so the
            // used rows run contiguously from 1. Only the last row is treated as the footer.
            var RowCount = worksheetForRead.RowsUsed().Count();
            var ColCount = worksheetForRead.LastColumnUsed().ColumnNumber();

            for (int x = 1; x <= RowCount; x++)
            {
                // Capture data from the sub (line item) table
                if(worksheetForRead.LastRowUsed().RowNumber() != x)
                {
                    // Each of the six cells is HTML-encoded before it is placed into the line-item
                    // row.
                    string subXLSREAD = string.Format(@"<tr> <td class=""tg-0pky"" style=""text-align: center;"">{0}</td> <td class=""tg-0pky"" colspan=""5"" style=""text-align: left;"">{1}</td> <td class=""tg-0pky"">{2}</td> <td class=""tg-0pky"" style=""text-align: end;"">{3}</td> <td class=""tg-0pky"">{4}</td> <td class=""tg-0pky"" colspan=""2"" style=""text-align: left;"">{5}</td> </tr>", HtmlText(worksheetForRead.Cell(x, 1).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 2).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 3).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 4).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 5).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 6).GetFormattedString()));
                    mushak65Rows.Add(subXLSREAD);
                }
                if (worksheetForRead.LastRowUsed().RowNumber() == x)
                {
                    // Build footer
                    string footerGetXLSDATA = string.Format(@"<tr> <td class=""tg-l2oz"" colspan=""6"" style=""font-weight:700;font-style:normal;text-align: end;"">Total :</td> <td class=""tg-0lax"">{0}</td> <td class=""tg-0lax"">{1}</td> <td class=""tg-0lax"">{2}</td> <td class=""tg-0lax"" colspan=""2""></td> </tr>", HtmlText(totalQty), HtmlText(worksheetForRead.Cell(x, 4).GetFormattedString()), HtmlText(worksheetForRead.Cell(x, 5).GetFormattedString()));

                    mushak65Rows.Add(footerGetXLSDATA);
                }
            }
            // The temporary workbook is deleted once its contents have been turned into HTML.
            if (File.Exists(sourceFile))
            {
                File.Delete(sourceFile);
            }

            // Load Mushak 6.5 template HTML file
            string printHTML = "";
            var htmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.5_en.html");
            // The Bengali template is used only when the current language is "bn". Otherwise the
            // English one is used.
            if(Languages.GetLanguage() == "bn")
            {
                htmlPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.5_bn.html");
            }
            if(File.Exists(htmlPath))
            {
                string getTemplate = File.ReadAllText(htmlPath);
                // The template's placeholders {0}–{7} receive, in order, the business name, BIN,
                // source location, destination location, transfer label, transfer date, current
                // time and the joined rows. Literal braces in the template must be doubled for
                // string.Format. If the file is missing, printHTML stays empty.
                printHTML = string.Format(getTemplate, HtmlText(businessName), HtmlText(businessBin), HtmlText(fromInventoryLocation), HtmlText(toInventoryLocation), HtmlText(inventoryTransferRef), HtmlText(inventoryTransferDate), HtmlText(inventoryTransferCurrentDateTime), string.Join("", mushak65Rows));
                // Remove <script> from the PrintHTML message
                printHTML = s_regexScript.Replace(printHTML, "");
            }
            using (var div = Div(null, null, null, null, null, null, "mushakPrint", "padding: 30px;width: 0px;"))
            {
                Write(printHTML);
                Write("<script type=\"text/javascript\">");
                // Each button inside a table cell labelled "Print" or its Bengali equivalent is
                // removed. In its place, a button that calls printDivMushak is appended to the
                // button's parent cell.
                Write( $@"Array.from(document.querySelectorAll('td button')).forEach((element, index) => {{ if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') {{ element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">{Strings.PrintMushak}</button>'); element.remove() }} }});" );
                // printDivMushak joins the inner HTML of every .htmlTemplateMushak_6_5 element,
                // separated by page breaks. It writes the result into a new window, prints it,
                // then closes the window.
                Write( @" /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_5')).forEach((element, index) => { printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }");
                Write("</script>");
            }
        }
    }
}
