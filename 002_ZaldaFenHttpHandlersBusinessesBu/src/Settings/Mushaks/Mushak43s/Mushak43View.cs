/*
 * Builds the on-screen Mushak 4.3 record for one saved Mushak43 item and supplies its title and
 * edit form. InnerGet3 lays the bill-of-materials rows, direct and indirect expenses, profit and
 * totals out on a ClosedXML worksheet, so cell formulas and number formats produce the displayed
 * figures. The workbook is saved to a temporary file, reloaded to patch amounts shown without a
 * leading zero, and reloaded again to read every formatted cell into HTML table rows. Those rows,
 * the business details and the dates are merged into a language-specific HTML template, and a
 * script is appended that replaces the page's Print button with one that prints only the Mushak
 * section. The temporary file is deleted once the rows have been read.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak43s;

using System;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using HttpFramework.Html;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using static ZaldaFen.Extensions.LocalShortDisplayString;
using Strings = TwoAccountsWebdotNet.Globalization.Strings;

/// <summary>
/// Protobuf-serializable view whose FileID and Key pick the business file and the Mushak43 record
/// to show.
/// </summary>
[ProtoContract]
internal sealed class Mushak43View : NakedView<Mushak43>
{
    /// <summary>
    /// Returns the record's issue date as a short local date for the page title, or null when no
    /// record exists under Key.
    /// </summary>
    internal override string GetTitle()
    {
        var o = ApplicationData.Get(this.FileID).SingleOrDefault<Mushak43>(this.Key);

        return o == null
            ? null
            : o.IssueDate.ToLocalShortDisplayString();
    }

    /// <summary>
    /// Edit opens a Mushak43Form bound to the same file and record key.
    /// </summary>
    protected override Form GetEditHandler() => new Mushak43Form
    {
        FileID = this.FileID,
        Key = this.Key
    };

    /// <summary>
    /// Renders the report body; o is the record for Key and may be null, in which case nothing is
    /// written.
    /// </summary>
    protected override void InnerGet3(Mushak43 o, string name)
    {
        if (o == null)
        {
            return;
        }

        var business = ApplicationData.Get(this.FileID).Single<BusinessDetails>();
        var companyName = business.Name;
        // A blank business name falls back to the file ID so the header is never empty.
        if (string.IsNullOrWhiteSpace(companyName))
        {
            companyName = this.FileID;
        }

        // Stays empty unless a custom field's key matches the fixed identifier below; if more than
        // one field matches, the last one wins.
        var vatRegistrationNo = "";
        if (business.CustomFields != null)
        {
            foreach (var field in business.CustomFields)
            {
                var id = field.Key;
                if (id.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                {
                    vatRegistrationNo = field.Value.ToString();                   
                }
            }
        }

        // A blank address becomes an empty string so it can be HTML-encoded and substituted into
        // the template.
        var companyAddress = business.Address;
        if (string.IsNullOrWhiteSpace(companyAddress))
        {
            companyAddress = "";
        }
        var database = ApplicationData.Get(this.FileID);
        var baseCurrency = ApplicationData.Get(this.FileID).Single<BaseCurrency>();
        var mushak43 = ApplicationData.Get(this.FileID).SingleOrDefault<Mushak43>(this.Key);
        var dateAndNumberFormat = database.Single<DateAndNumberFormat>();
        var dateFormat = "yyyy-MM-dd";
        if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.DateFormat))
        {
            dateFormat = dateAndNumberFormat.DateFormat;
        }
        // Stays empty when no number format is stored, which leaves cells in the spreadsheet's
        // general format.
        string currencyFormat = "";
        if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
        {
            using var ms = new System.IO.MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat));
            // NumberFormat holds a base64 protobuf blob, which is decoded into group separator and
            // group sizes.
            var parts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);
            var numberFormatInfo = new System.Globalization.NumberFormatInfo();
            numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces);
            numberFormatInfo.NumberDecimalSeparator = ".";
            numberFormatInfo.NumberGroupSeparator = parts.GroupSeparator;
            numberFormatInfo.NumberGroupSizes = parts.GroupSizes;

            // Turns a formatted sample number into an Excel mask by replacing digits 1-9 with '#',
            // e.g. with "," groups of 3 and 2 decimals "123,456,789.00" becomes "###,###,###.00".
            // The zeros stay, so decimals are forced but the integer part is optional, and 0.5
            // renders as ".50"; the passes below add the missing "0".
            currencyFormat = Regex.Replace(123456789.ToString("N", numberFormatInfo), "[1-9]", "#");
        }
        var itemList = new System.Collections.Generic.List<string>();
        // The worksheet is only a layout grid: bill-of-materials and direct expenses in columns
        // 1-5, indirect expenses and profit in columns 6-7, totals on the last row.
        using var workbook = new XLWorkbook();
        var worksheet =
            workbook.Worksheets.Add("TwoAccountsWeb"
            );
        var issueDate = o.IssueDate.ToLocalShortDisplayString();
        var purchaseDate = "";
        // The purchase date is shown only when the record is flagged as the first delivery of
        // goods; otherwise that template field is blank.
        if (o.FirstDeliveryDateOfGoods)
        {
            purchaseDate = o.Date.ToLocalShortDisplayString();
        }
        var finishedItemCode = System.Net.WebUtility.HtmlEncode(ApplicationData.Get(this.FileID).SingleOrDefault<InventoryItem>(o.FinishedInventoryItem)?.ItemCode);
        var finishedItemName = System.Net.WebUtility.HtmlEncode(ApplicationData.Get(this.FileID).SingleOrDefault<InventoryItem>(o.FinishedInventoryItem)?.NameWithCode);
        var finishedItemUnitName = System.Net.WebUtility.HtmlEncode(ApplicationData.Get(this.FileID).SingleOrDefault<InventoryItem>(o.FinishedInventoryItem)?.UnitName);
        // Row counter for bill-of-materials lines, starting at row 1.
        int rowCount = 1;
        foreach (var item in mushak43.BillOfMaterials)
        {
            var billOfMaterialItem = database.SingleOrDefault<InventoryItem>(item.BillOfMaterials);
            var finishedItem = database.SingleOrDefault<InventoryItem>(mushak43.FinishedInventoryItem);
            var unitNameInBillOfMaterialItem = billOfMaterialItem?.UnitName;
            if (!string.IsNullOrWhiteSpace(unitNameInBillOfMaterialItem))
            {
                // Appends the unit as " - unit" only when it is non-blank, so names without a unit
                // have no trailing dash.
                unitNameInBillOfMaterialItem = " - " + billOfMaterialItem?.UnitName;
            }
            worksheet.Cell(rowCount, 1).Value = billOfMaterialItem?.NameWithCode + unitNameInBillOfMaterialItem;
            worksheet.Cell(rowCount, 2).Value = item.Qty;

            // Materials without a default purchase price cost 0; the invariant culture keeps "."
            // as the decimal point inside the formula.
            var purchasePrice = "0.0";
            if (billOfMaterialItem != null && billOfMaterialItem.HasDefaultPurchaseUnitPrice)
            {
                purchasePrice = billOfMaterialItem.DefaultPurchaseUnitPrice.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }
            // Column C is quantity times unit price, e.g. row 3 with price 12.5 gives
            // "=(B3*12.5)".
            worksheet.Cell(rowCount, 3).FormulaA1 = $"=(B{rowCount}*{purchasePrice})";
            worksheet.Cell(rowCount, 3).Style.NumberFormat.Format = currencyFormat;

            worksheet.Cell(rowCount, 4).Value = item.DamagedQty;

            // Column E is the damaged quantity as a percentage of the quantity, e.g. 2 damaged of
            // 40 gives 5.
            worksheet.Cell(rowCount, 5).FormulaA1 = $"=(D{rowCount}/B{rowCount})*100";

            // When the quantity prints as "0" the percentage cell is emptied instead of holding a
            // division by zero.
            if (item.Qty.ToString() == "0")
            {
                worksheet.Cell(rowCount, 5).Value = "";
            }

            worksheet.Cell(rowCount, 5).Style.NumberFormat.Format = currencyFormat;

            rowCount++;
        }
        // Direct expenses continue directly below the last bill-of-materials row, or start at row
        // 1 when there are none.
        int directExpenseRowCount = (worksheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
        foreach (var item in mushak43.DirectExpenseItems)
        {
            string directExpenseItem = "";
            if (item.Account.HasValue)
            {
                var directExpenseItems = ApplicationData.Get(this.FileID).SingleOrDefault(item.Account.Value);
                // The account fetched by Guid is round-tripped through JSON into a dynamic object
                // so NameWithCode can be read whatever its concrete type is.
                dynamic y = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(directExpenseItems).ToString());
                directExpenseItem = y.NameWithCode.ToString();
                if (string.IsNullOrWhiteSpace(directExpenseItem))
                    worksheet.Cell(directExpenseRowCount, 1).Value = "";

            }
            worksheet.Cell(directExpenseRowCount, 1).Value = directExpenseItem;
            worksheet.Cell(directExpenseRowCount, 2).Value = "";
            // The amount goes in column C so the column C total sums material costs and direct
            // expenses together.
            worksheet.Cell(directExpenseRowCount, 3).Value = item.Amount;
            worksheet.Cell(directExpenseRowCount, 3).Style.NumberFormat.Format = currencyFormat;
            worksheet.Cell(directExpenseRowCount, 4).Value = "";
            worksheet.Cell(directExpenseRowCount, 5).Value = "";
            directExpenseRowCount++;
        }

        // Indirect expenses start again at row 1, filling columns F and G alongside the material
        // rows.
        int indirectExpenseRowCount = 1;
        foreach (var item in mushak43.IndirectExpenseItems)
        {
            string indirectExpenseItem = "";
            if (item.Account.HasValue)
            {
                var indirectExpenseItems = ApplicationData.Get(this.FileID).SingleOrDefault(item.Account.Value);
                dynamic y = Newtonsoft.Json.JsonConvert.DeserializeObject(Newtonsoft.Json.JsonConvert.SerializeObject(indirectExpenseItems).ToString());
                indirectExpenseItem = y.NameWithCode.ToString();
                if (string.IsNullOrWhiteSpace(indirectExpenseItem))
                    worksheet.Cell(indirectExpenseRowCount, 6).Value = "";
            }
            worksheet.Cell(indirectExpenseRowCount, 6).Value = indirectExpenseItem;
            worksheet.Cell(indirectExpenseRowCount, 7).Value = item.Amount;
            worksheet.Cell(indirectExpenseRowCount, 7).Style.NumberFormat.Format = currencyFormat;
            indirectExpenseRowCount++;
        }

        // The profit line goes below whichever block (left or right) is longer.
        int ProfItemCount = (worksheet.LastRowUsed()?.RowNumber() ?? 0) + 1;

        worksheet.Cell(ProfItemCount, 6).Value = "Profit";
        worksheet.Cell(ProfItemCount, 7).Value = mushak43.ExpectedProfit;
        worksheet.Cell(ProfItemCount, 7).Style.NumberFormat.Format = currencyFormat;

        // Recomputed after the profit row is written, so the totals row always sits one row below
        // it.
        ProfItemCount = worksheet.LastRowUsed().RowNumber() + 1;
        // Both totals sum everything above the totals row, e.g. totals on row 6 give
        // "=SUM(C1:C5)".
        worksheet.Cell(ProfItemCount, 3).FormulaA1 = $"=SUM(C1:C{ProfItemCount - 1})";
        worksheet.Cell(ProfItemCount, 3).Style.NumberFormat.Format = currencyFormat;

        worksheet.Cell(ProfItemCount, 7).FormulaA1 = $"=SUM(G1:G{ProfItemCount - 1})";
        worksheet.Cell(ProfItemCount, 7).Style.NumberFormat.Format = currencyFormat;

        // GetFormattedString evaluates the SUM formulas and applies the mask, so the totals come
        // back as display text.
        var total1 = worksheet.Cell(ProfItemCount, 3).GetFormattedString();
        var total2 = worksheet.Cell(ProfItemCount, 7).GetFormattedString();
        // Replaces only the first "." with "0.", so ".75" becomes "0.75" and "-.75" becomes
        // "-0.75".
        if (total1.StartsWith(".") || total1.StartsWith("-."))
        {
            Regex r = new(Regex.Escape("."));
            string rez = r.Replace(total1, "0.", 1);
            total1 = rez;
        }
        if (total2.StartsWith(".") || total2.StartsWith("-."))
        {
            Regex r = new(Regex.Escape("."));
            string rez = r.Replace(total2, "0.", 1);
            total2 = rez;
        }
        // A new Guid names the temporary file, so concurrent renders do not write over each
        // other's workbook.
        Guid g = Guid.NewGuid();
        string projDirPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TwoAccountsWebdotNet");
        if (!System.IO.Directory.Exists(projDirPath))
        {
            System.IO.Directory.CreateDirectory(projDirPath);
        }
        string sFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TwoAccountsWebdotNet", $"{g}.xlsx");
        workbook.SaveAs(sFilePath);
        // The saved workbook is reopened and every used cell is scanned for amounts displayed
        // without a leading zero.
        using var workbook1 = new XLWorkbook(sFilePath);
        var worksheets = workbook1.Worksheet(1);
        int lastRows = worksheets.LastRowUsed().RowNumber();
        int lastColumn = worksheets.LastColumnUsed().ColumnNumber();
        int column = 1;
        int row = 1;
        while (row <= lastRows)
        {
            while (column <= lastColumn)
            {
                var cellValue = worksheets.Cell(row, column).GetFormattedString();
                if (cellValue.StartsWith(".") || cellValue.StartsWith("-."))
                {
                    // Only cells whose display text parses as a number are rewritten, so labels
                    // starting with "." are left as they are.
                    bool amount = double.TryParse(worksheets.Cell(row, column).GetFormattedString(), out double amount1);

                    if (amount)
                    {
                        Regex r = new(Regex.Escape("."));
                        string rez = r.Replace(cellValue, "0.", 1);
                        // The totals row and the quantity columns B and D are excluded; other
                        // matches are replaced by their "0."-prefixed text and keep the mask.
                        if ((worksheets.LastRowUsed().RowNumber() != row) && (column != 2) && (column != 4))
                        {
                            worksheets.Cell(row, column).Value = $"{rez}";
                            worksheets.Cell(row, column).Style.NumberFormat.Format = currencyFormat;
                        }
                    }
                }
                column = column + 1;
            }
            row += 1;
            column = 1;
        }
        workbook1.SaveAs(sFilePath);
        // Reloaded once more so rows are read from the patched file.
        using var workbook2 = new XLWorkbook(sFilePath);
        var worksheets1 = workbook2.Worksheet(1);
        // Row count minus the totals row, i.e. the number of item rows; the profit and totals rows
        // always exist, so this is at least 1.
        int lastRowCount = worksheets1.RowsUsed().Count() - 1;
        int lastColumn1 = worksheets1.LastColumnUsed().ColumnNumber();
        // The serial number, finished item code, name (two columns wide) and unit cells span all
        // item rows, so they are emitted only once.
        string trow = $"<tr> <td class=\"tg-0pky\" rowspan=\"{lastRowCount}\" style=\" vertical-align: middle; text-align: center; font-weight: bold; \"> 1 </td> <td class=\"tg-0pky\" rowspan=\"{lastRowCount}\" style=\" vertical-align: middle; text-align: left; font-weight: bold; \"> {finishedItemCode} </td> <td class=\"tg-0pky\" colspan=\"2\" rowspan=\"{lastRowCount}\" style=\" vertical-align: middle; text-align: left; font-weight: bold; \"> {finishedItemName} </td> <td class=\"tg-0pky\" rowspan=\"{lastRowCount}\" style=\" vertical-align: middle; text-align: left; font-weight: bold;\"> {finishedItemUnitName} </td>";
        for (int i = 1; i <= lastRowCount; i++)
        {
            string items = "";
            // The first row carries the spanning cells in front of its own cells; later rows have
            // only the per-row cells. Column 8 is never written above, so its cell comes out
            // empty.
            if (i == 1)
            {
                items = string.Format("{0}" +
               "<td class=\"tg-0pky\" style=\"text-align: left;\">{1}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{2}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{3}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{4}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{5}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: left;\">{6}</td> " +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{7}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: left;\">{8}</td>" +
" </tr>", trow,
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 1).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 2).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 3).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 4).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 5).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 6).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 7).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 8).GetFormattedString()));
            }
            else
            {
                items = string.Format("<tr>" +
               " <td class=\"tg-0pky\" style=\"text-align: left;\">{0}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{1}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{2}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{3}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{4}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: left;\">{5}</td> " +
               " <td class=\"tg-0pky\" style=\"text-align: end;\">{6}</td>" +
               " <td class=\"tg-0pky\" style=\"text-align: left;\">{7}</td>" +
" </tr>",
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 1).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 2).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 3).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 4).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 5).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 6).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 7).GetFormattedString()),
               System.Net.WebUtility.HtmlEncode(worksheets1.Cell(i, 8).GetFormattedString()));
            }
            // Each row's HTML is collected in order and joined into one string for the template.
            itemList.Add(items);
        }
        // Leading cells span five columns to cover serial, code, name and unit, which puts total1
        // under column C and total2 under column G.
        var totalRow = $"<tr> <td class=\"tg-dvpl\" colspan=\"5\"><span style=\"font-weight:700;font-style:normal\">Total :</span></td> <td class=\"tg-0pky\"></td> <td class=\"tg-0pky\"></td> <td class=\"tg-0pky\" style=\"text-align: end;font-weight: bold;\">{System.Net.WebUtility.HtmlEncode(total1)}</td> <td class=\"tg-0pky\"></td> <td class=\"tg-0pky\"></td> <td class=\"tg-0pky\"></td> <td class=\"tg-0pky\" style=\"text-align: end;font-weight: bold;\">{System.Net.WebUtility.HtmlEncode(total2)}</td> <td class=\"tg-0pky\"></td> </tr>";
        // The temporary workbook is removed once every value has been read from it.
        if (System.IO.File.Exists(sFilePath))
        {
            System.IO.File.Delete(sFilePath);
        }
        var mushakHtml = "";
        var filePathMushak = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_4.3_en.html");
        // The English template is the default; the Bengali one is used only when the current
        // language is "bn".
        if (Languages.GetLanguage() == "bn")
        {
            filePathMushak = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_4.3_bn.html");
        }
        // If the template file is missing, mushakHtml stays empty and only the wrapper div and
        // script are written.
        if (System.IO.File.Exists(filePathMushak))
        {
            var readHTML = System.IO.File.ReadAllText(filePathMushak);
            // The template is filled positionally: {0} name, {1} address, {2} VAT number, {3}
            // issue date, {4} purchase date, {5} item rows, {6} total row. Any literal braces in
            // the template must therefore be doubled.
            mushakHtml = string.Format(readHTML, System.Net.WebUtility.HtmlEncode(companyName), System.Net.WebUtility.HtmlEncode(companyAddress), System.Net.WebUtility.HtmlEncode(vatRegistrationNo),
                System.Net.WebUtility.HtmlEncode(issueDate), System.Net.WebUtility.HtmlEncode(purchaseDate), string.Join("", itemList), totalRow);
            // Script blocks are stripped from the filled template, so the only script on the page
            // is the one written below.
            Regex excludeScriptPattern = new("<script[^>]*>[\\s\\S]*?</script>");

            mushakHtml = excludeScriptPattern.Replace(mushakHtml, "");
        }
        // The mushakPrint div wraps the template output; the using disposes it after both writes,
        // so they end up inside it.
        using var div = this.Div(className: "mushakPrint", style: "padding: 30px;width: 0px;");
        this.Write(mushakHtml);
        // Swaps every table-cell button labelled Print, or its Bengali label, for a Print Mushak
        // button. printDivMushak joins the inner HTML of each .htmlTemplateMushak_4_3 element with
        // page breaks and prints it from a new window.
        this.Write($"<script type=\"text/javascript\">" +
            $"Array.from(document.querySelectorAll('td button')).forEach((element, index) => {{ if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') {{ element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + $"</button>'); element.remove() }} }});" +
            $" /* print */" +
            $" function printDivMushak() {{ var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_4_3')).forEach((element, index) => {{ printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }}); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }}</script>");
    }
}
