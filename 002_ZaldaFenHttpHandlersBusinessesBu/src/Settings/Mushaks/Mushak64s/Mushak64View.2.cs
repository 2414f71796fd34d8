/*
 * Renders the view of one Mushak64 record as a printable HTML page built from its linked
 * production order. The record's contractor setting picks whether party details come from a
 * customer, a supplier or the record's own fields; the business details give the organization's
 * name, address and a custom-field value. The production order's bill of materials goes through a
 * ClosedXML worksheet in a temporary xlsx file so that quantities and their total come back as
 * formatted strings. Those strings become HTML table rows, which are merged with the other values
 * into a language-specific template file. A script is then written after the template to swap the
 * page's Print button for one that prints the Mushak sections.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ClosedXML.Excel;
using HttpFramework;
using HttpFramework.Html;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s
{
    using Globalization = TwoAccountsWebdotNet.Globalization;
    [ProtoContract]
    sealed class Mushak64View : NakedView<global::TwoAccountsWebdotNet.Model.Mushak64>
    {
        internal override string GetTitle()
        {
            // Null when no Mushak64 has this Key.
            return ApplicationData.Get(FileID).SingleOrDefault<global::TwoAccountsWebdotNet.Model.Mushak64>(Key)?.Reference;
        }

        protected override Form GetEditHandler()
        {
            // The edit form is given the same FileID and Key, so it opens the record being viewed.
            return new Mushak64Form { FileID = FileID, Key = Key };
        }

        protected override void InnerGet3(global::TwoAccountsWebdotNet.Model.Mushak64 o, string name)
        {
            // Nothing is written when the record is missing or has no production order, since
            // every later value comes from that order.
            if (o == null || !o.ProductionOrder.HasValue)
                return;

            var businessDetails = ApplicationData.Get(FileID).Single<global::TwoAccountsWebdotNet.Model.BusinessDetails>();

            var nameOfOrganization = businessDetails.Name ?? "";
            var binOfOrganization = "";
            var addressOfOrganization = businessDetails.Address ?? "";

            // The organization's BIN is read from the custom field with this fixed key; if that
            // key repeats, the last match is kept.
            if (businessDetails.CustomFields != null)
                foreach (var customField in businessDetails.CustomFields)
                    if (customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                        binOfOrganization = customField.Value.ToString();

            var baseCurrency = ApplicationData.Get(FileID).Single<global::TwoAccountsWebdotNet.Model.BaseCurrency>();
            var noOfDecimal = baseCurrency.DecimalPlaces.ToString();
            // Falls back to two places only when the text is blank.
            if (string.IsNullOrWhiteSpace(noOfDecimal))
                noOfDecimal = "2";

            var contractorName = "";
            var contractorBIN = "";
            var contractorAddress = "";

            // Contractor decides the source of name, BIN and address; any other value leaves all
            // three empty. Customers use BillingAddress, suppliers use Address, and the BIN comes
            // from a different fixed custom-field key for each.
            if (o.Contractor.ToString() == "Customer")
                if (o.Customer.HasValue && o.Customer.HasValue)
                {
                    var c = ApplicationData.Get(FileID).SingleOrDefault<global::TwoAccountsWebdotNet.Model.Customer>(o.Customer.Value);

                    contractorName = c.Name ?? "";

                    if (c.CustomFields != null)
                        foreach (var customField in c.CustomFields)
                            if (customField.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
                                contractorBIN = customField.Value.ToString();

                    contractorAddress = c.BillingAddress ?? "";
                }

            if (o.Contractor.ToString() == "Supplier")
                if (o.Supplier.HasValue && o.Supplier.HasValue)
                {
                    var c = ApplicationData.Get(FileID).SingleOrDefault<global::TwoAccountsWebdotNet.Model.Supplier>(o.Supplier.Value);

                    contractorName = c.Name ?? "";

                    if (c.CustomFields != null)
                        foreach (var customField in c.CustomFields)
                            if (customField.Key.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")
                                contractorBIN = customField.Value.ToString();

                    contractorAddress = c.Address ?? "";
                }

            if (o.Contractor.ToString() == "Other")
                if (o.Contact != null)
                {
                    // For "Other", the party is typed on the record itself rather than looked up.
                    contractorName = o.Contact ?? "";
                    contractorBIN = o.OtherContactBin ?? "";
                    contractorAddress = o.OtherContactAddress ?? "";
                }

            var db = ApplicationData.Get(FileID);
            var productionOrder = ApplicationData.Get(FileID).SingleOrDefault<global::TwoAccountsWebdotNet.Model.ProductionOrder>(o.ProductionOrder);

            // Gives reference, a dash and the short date; with a blank reference the null
            // concatenates as empty, leaving only the date.
            var referenceAndDate = (!string.IsNullOrWhiteSpace(productionOrder.Reference) ? productionOrder.Reference + " — " : null) + productionOrder.Date.ToShortDateString();
            var productionDate = productionOrder.Date.ToLocalShortDisplayString();
            // Server local time at render.
            var printedDateTime = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");

            var mushkArray = ApplicationData.Get(FileID).OfType<global::TwoAccountsWebdotNet.Model.Mushak64>().ToArray();

            var _DateAndNumberFormat = db.Single<global::TwoAccountsWebdotNet.Model.DateAndNumberFormat>();

            var numberFormat = "";
            // When no number format is stored, numberFormat stays empty.
            if (!string.IsNullOrWhiteSpace(_DateAndNumberFormat.NumberFormat))
            {
                // The stored format is base64 of a protobuf NumberFormatParts message.
                using (var memoryStream = new MemoryStream(Convert.FromBase64String(_DateAndNumberFormat.NumberFormat)))
                {
                    var numberParts = ProtoBuf.Serializer.Deserialize<global::TwoAccountsWebdotNet.Model.DateAndNumberFormat.NumberFormatParts>(memoryStream);

                    var numberFormatInfo = new NumberFormatInfo
                    {
                        NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces),
                        NumberDecimalSeparator = ".",
                        NumberGroupSeparator = numberParts.GroupSeparator,
                        NumberGroupSizes = numberParts.GroupSizes
                    };

                    var number = 123456789;
                    // Formats a sample number and masks its digits to get a pattern. With
                    // separator "," and group sizes {3}, two decimals: "123,456,789.00" becomes
                    // "###,###,###.00"; the zeros survive because only 1 to 9 are replaced.
                    numberFormat = Regex.Replace(number.ToString("N", numberFormatInfo), "[1-9]", "#");
                }
            }

            List<string> tableRow = new List<string>();

            using XLWorkbook workbook = new XLWorkbook();
            IXLWorksheet worksheet = workbook.Worksheets.Add("LanlaToWeb");
            var sl = 1;
            // One row per material, starting at row 1 with no header: serial, item, description
            // with unit, quantity, finished item.
            foreach (var bom in productionOrder.BillOfMaterials ?? [])
            {
                var bomItem = db.SingleOrDefault<global::TwoAccountsWebdotNet.Model.InventoryItem>(bom.BillOfMaterials);
                // The finished item is the same for every row.
                var productionItem = db.SingleOrDefault<global::TwoAccountsWebdotNet.Model.InventoryItem>(productionOrder.FinishedInventoryItem);

                worksheet.Cell(sl, 1).Value = sl.ToString();
                worksheet.Cell(sl, 2).Value = $"{bomItem?.NameWithCode ?? ""}";
                // Default description and unit name are joined with a space.
                worksheet.Cell(sl, 3).Value = $"{(bomItem.HasDefaultLineDescription ? bomItem.DefaultLineDescription : "") + " " + bomItem?.UnitName}";
                worksheet.Cell(sl, 4).Value = bom.Qty;
                worksheet.Cell(sl, 5).Value = $"Production : {productionItem?.NameWithCode}";
                sl++;
            }

            // The total goes one row below the last material row, so rows 1 to footerRow-1 are
            // summed. With no materials LastRowUsed is null, so the total goes in row 1 as zero.
            var footerRow = (worksheet.LastRowUsed()?.RowNumber() ?? 0) + 1;
            worksheet.Cell(footerRow, 4).FormulaA1 = footerRow > 1 ? $"=SUM(D1:D{footerRow - 1})" : "=0";

            var totalCost = worksheet.Cell(footerRow, 4).GetFormattedString();

            // Puts a zero before a leading point, so ".5" becomes "0.5" and "-.5" becomes "-0.5";
            // only the first point is changed.
            if (totalCost.StartsWith(".") || totalCost.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(totalCost, "0.", 1);
                totalCost = newText;
            }

            // A new GUID per render keeps concurrent renders from sharing a temporary file.
            var guid = Guid.NewGuid();
            var str_dir = Path.Combine(Path.GetTempPath(), @"LanlaToWebdotNet");
            if (!Directory.Exists(str_dir))
                Directory.CreateDirectory(str_dir);

            var tempFilePath = Path.Combine(Path.GetTempPath(), @"LanlaToWebdotNet", $"{guid.ToString()}.xlsx");

            // The finally block removes the temporary file even when saving or reloading throws.
            try
            {
            workbook.SaveAs(tempFilePath);

            // Skipped with no materials, as the sheet then holds only the total row.
            if (productionOrder.BillOfMaterials?.Any() == true)
            {
                using XLWorkbook workbook1 = new XLWorkbook(tempFilePath);
                var worksheet1 = workbook1.Worksheet(1);
                // Not null here, because at least one material row was written.
                var lastRow = worksheet1.LastRowUsed().RowNumber();
                var lastCol = worksheet1.LastColumnUsed().ColumnNumber();

                for (var i = 1; i <= lastRow; i++)
                    for (var j = 1; j <= lastCol; j++)
                    {
                        var cellValue = worksheet1.Cell(i, j).GetFormattedString();
                        var isNumeric = double.TryParse(cellValue, out double n);
                        // Only cells whose text parses as a number get the leading zero, written
                        // back as text with the masked format from above.
                        if (cellValue.StartsWith(".") || cellValue.StartsWith("-."))
                            if (isNumeric)
                            {
                                Regex regex = new Regex(Regex.Escape("."));
                                string newText = regex.Replace(cellValue, "0.", 1);
                                worksheet1.Cell(i, j).Value = newText;
                                worksheet1.Cell(i, j).Style.NumberFormat.Format = numberFormat;
                            }
                    }
                // Saved over the same file so the reload below sees the rewritten cells.
                workbook1.SaveAs(tempFilePath);
            }

            using XLWorkbook workbook2 = new XLWorkbook(tempFilePath);
            var worksheet2 = workbook2.Worksheet(1);
            // RowsUsed counts material rows plus the total row; with no materials it is 1, giving
            // just the Total row.
            var noOfTableRow = worksheet2.RowsUsed().Count();
            var noOfCol = worksheet2.LastColumnUsed().ColumnNumber();
            for (var i = 1; i <= noOfTableRow; i++)
            {
                // Every row except the last used one is a material row with five HTML-encoded
                // cells.
                if (worksheet2.LastRowUsed().RowNumber() != i)
                {
                    var row = "<tr>" +
                                   $@" <td class=""tg-0pky"" style=""text-align: center;"">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(i, 1).GetFormattedString())}</td> <td class=""tg-0pky"">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(i, 2).GetFormattedString())}</td> <td class=""tg-0pky"">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(i, 3).GetFormattedString())}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(i, 4).GetFormattedString())}</td> <td class=""tg-0pky"" colspan=""2"">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(i, 5).GetFormattedString())}</td> "
                                 + "</tr>";
                    tableRow.Add(row);
                }
                // The last used row is the total row; its value comes from totalCost, already
                // given its leading zero above.
                if (worksheet2.LastRowUsed().RowNumber() == i)
                {
                    var row = "<tr>" +
                                   $@" <td class=""tg-0pky"" colspan=""3"" style=""font-weight:700;font-style:normal;text-align: end;"">Total :</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{System.Net.WebUtility.HtmlEncode(totalCost)}</td> <td class=""tg-0pky"" colspan=""2""></td> "
                                 + "</tr>";
                    tableRow.Add(row);
                }
            }
            }
            finally
            {
            // The file is removed whether or not the workbook steps succeeded.
            if (System.IO.File.Exists(tempFilePath))
                System.IO.File.Delete(tempFilePath);
            }

            var production_order_html = "";
            // The English template is the default; "bn" switches to the Bengali one.
            var htmlTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.4_en.html");
            if (Globalization.Languages.GetLanguage() == "bn")
                htmlTemplatePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.4_bn.html");

            // Without a template file, production_order_html stays empty and only the print script
            // is written.
            if (System.IO.File.Exists(htmlTemplatePath))
            {
                var html = System.IO.File.ReadAllText(htmlTemplatePath);
                // Placeholders {0} to {9} receive, in order, organization name, BIN and address,
                // contractor name, BIN and address, reference with date, production date, print
                // time and the joined rows. The rows are not encoded again, as their cell text was
                // encoded when each row was built.
                production_order_html = string.Format(html, System.Net.WebUtility.HtmlEncode(nameOfOrganization), System.Net.WebUtility.HtmlEncode(binOfOrganization),
                                      System.Net.WebUtility.HtmlEncode(addressOfOrganization), System.Net.WebUtility.HtmlEncode(contractorName), System.Net.WebUtility.HtmlEncode(contractorBIN),
                                      System.Net.WebUtility.HtmlEncode(contractorAddress), System.Net.WebUtility.HtmlEncode(referenceAndDate), System.Net.WebUtility.HtmlEncode(productionDate),
                                      System.Net.WebUtility.HtmlEncode(printedDateTime), string.Join("", tableRow));

                // Removes script elements from the merged template, so only the script written
                // below runs from this view.
                Regex reg = new Regex("<script[^>]*>[\\s\\S]*?</script>");
                production_order_html = reg.Replace(production_order_html, "");
            }

            // The class, as Mushak64View.cs (left out) and the other forms write it: SendEmail knows a form by it.
            using (var div = Div(@class: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                // The template output is written as HTML, unencoded.
                Write(production_order_html);
                // Replaces each table-cell button labelled Print, in either language, with a Print
                // Mushak button. Its handler copies the inner HTML of each htmlTemplateMushak_6_4
                // element, adding a page break after each, into a new window and prints it.
                Write(@"<script type=""text/javascript"">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">" + Globalization.Strings.PrintMushak + @"</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_4')).forEach((element, index) => { printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
