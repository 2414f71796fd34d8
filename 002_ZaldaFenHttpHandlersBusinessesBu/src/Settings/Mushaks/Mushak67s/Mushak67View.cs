/*
 * Renders one Mushak67 record as a printable page, built from its linked credit note and the sales
 * invoice that credit note refers to. It gathers seller and customer details and an optional
 * vehicle row. It then writes one worksheet row per transaction line: the invoice in columns A–D
 * and the credit note in E–H, each with two percentage formulas, plus a SUM totals row underneath.
 * The workbook is saved to a temporary file, reloaded and reformatted, and its totals are read
 * back as formatted strings. Those strings become a single HTML table row, which goes into a
 * template file together with the other values. A script that replaces the page's Print button is
 * added after it.
 */
using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Engines;
using TwoAccountsWebdotNet.Engines.Query;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Login;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Properties;
using ZaldaFen.Attributes;
using AngleSharp;
using Sentry;
using System.Collections.Generic;
using System.IO;
using HttpFramework;
using ZaldaFen;
using ClosedXML.Excel;
using System.Text.RegularExpressions;
using static TwoAccountsWebdotNet.Engines.InventoryQuantityEngine;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s
{
    /// <summary>
    /// Read-only view of one Mushak67 chosen by Key; the title and the edit handler read the same
    /// FileID and Key.
    /// </summary>
    [ProtoContract]
    sealed class Mushak67View : NakedView<Mushak67>
    {
        internal override string GetTitle()
        {
            // The title is the record's reference, or null when no record with this Key exists.
            return ApplicationData.Get(this.FileID).SingleOrDefault<Mushak67>(this.Key)?.Reference;
        }

        protected override Form GetEditHandler()
        {
            return new Mushak67Form
            {
                FileID = this.FileID,
                Key = this.Key
            };
        }

        /// <summary>
        /// Writes the whole page for the loaded record. Nothing is written when the record is
        /// missing or has no linked credit note.
        /// </summary>
        protected override void InnerGet3(Mushak67 o, string name)
        {
            if (o == null)
            {
                return;
            }
            if (!o.CreditNote.HasValue)
            {
                return;
            }

            BusinessDetails businessDetails = ApplicationData.Get(this.FileID).Single<BusinessDetails>();

            string vendorName = businessDetails.Name ?? "";
            string vendorGstin = "";
            if (businessDetails.CustomFields != null)
            {
                // If several entries had the matching key, the last one would win. The value stays
                // empty when the business has no such custom field.
                foreach (var customField in businessDetails.CustomFields)
                {
                    if (customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        vendorGstin = customField.Value.ToString();
                    }
                }
            }
            string vendorAddress = businessDetails.Address ?? "";


            BaseCurrency baseCurrencyAndVersion = ApplicationData.Get(this.FileID).Single<BaseCurrency>();
            string NUMBEROFDECIMALPLACES = baseCurrencyAndVersion.DecimalPlaces.ToString();
            if (string.IsNullOrWhiteSpace(NUMBEROFDECIMALPLACES))
            {
                NUMBEROFDECIMALPLACES = "2";
            }


            string customerName = "";
            string customerGstin = "";
            string customerAddress = "";


            // When no customer is linked, or the key matches no customer, the name, vendor-style
            // field and address all stay empty strings, so the template still gets text for those
            // placeholders.
            if (ApplicationData.Get(this.FileID).SingleOrDefault<Customer>(o.Customer) != null && o.Customer.HasValue)
            {
                Customer customer = ApplicationData.Get(this.FileID).SingleOrDefault<Customer>(o.Customer.Value);

                customerName = customer.Name ?? "";
                if (customer.CustomFields != null)
                {
                    // Same lookup as for the business, but against a different fixed custom-field
                    // key on the customer.
                    foreach (var customField in customer.CustomFields)
                    {
                        if (customField.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
                        {
                            customerGstin = customField.Value.ToString();
                        }
                    }
                }
                customerAddress = customer.BillingAddress ?? "";

            }


            string vehicleDetail = "";
            if (o.CustomFields != null)
            {
                foreach (var customField in o.CustomFields)
                {
                    // A visible vehicle row is produced only when the record's custom field under
                    // this key is non-blank. The value is HTML-encoded because the row itself is
                    // passed into the template without encoding.
                    if (customField.Key.ToString() == "75d29fa8-2dce-4450-a450-0273c6e946fc")
                    {
                        if (!string.IsNullOrWhiteSpace(customField.Value.ToString()))
                        {

                            vehicleDetail = $"<tr> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\">{System.Net.WebUtility.HtmlEncode(customField.Value.ToString())}</td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> </tr>";
                        }
                    }
                }
            }
            // With no value, a row of the same shape is still produced but hidden with
            // display:none. This keeps the template's row layout the same in both cases.
            if (string.IsNullOrWhiteSpace(vehicleDetail))
            {
                vehicleDetail = "<tr style=\"display: none;\"> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td>  </tr>";
            }



            CreditNote creditNote = ApplicationData.Get(this.FileID).SingleOrDefault<CreditNote>(o.CreditNote);
            // Without a linked sales invoice there is nothing to compare, so nothing is written.
            if (!creditNote.SalesInvoice.HasValue)
            {
                return;
            }
            SalesInvoice salesinvoice = ApplicationData.Get(this.FileID).SingleOrDefault<SalesInvoice>(creditNote.SalesInvoice);


            // For example, reference "CN-5" gives "CN-5 — " followed by the short date. A blank
            // reference concatenates null, which adds nothing, so the string is just the date.
            string creditnoteReference = (!string.IsNullOrWhiteSpace(creditNote.Reference) ? creditNote.Reference + " — " : null) + creditNote.IssueDate.ToShortDateString();
            string creditnoteReferenceIssueDate = creditNote.IssueDate.ToLocalShortDisplayString();
            // Stamped with the server's current local time at the moment the page is rendered, not
            // with any date stored on the record.
            string creditnoteReferencedisplaydate = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");


            string salesReference = (!string.IsNullOrWhiteSpace(salesinvoice.Reference) ? salesinvoice.Reference + " — " : null) + salesinvoice.IssueDate.ToShortDateString();


            string description = creditNote.GetDescriptionOrNull();

            List<string> tableRowHtmlProducts = new List<string>();

            Database db = ApplicationData.Get(this.FileID);

            // highnum becomes the Excel number format used for the money totals. It stays an empty
            // string when no number format is stored.
            DateAndNumberFormat dateAndNumberFormat = db.Single<DateAndNumberFormat>();
            string highnum = "";
            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    // The stored number format is a base64 string of protobuf-encoded parts. Only
                    // the group separator and the group sizes are taken from it; the decimal
                    // separator is forced to ".".
                    DateAndNumberFormat.NumberFormatParts p = ProtoBuf.Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(stream);

                    System.Globalization.NumberFormatInfo n = new System.Globalization.NumberFormatInfo();
                    n.NumberDecimalDigits = Convert.ToInt32(baseCurrencyAndVersion.DecimalPlaces);
                    n.NumberDecimalSeparator = ".";
                    n.NumberGroupSeparator = p.GroupSeparator;
                    n.NumberGroupSizes = p.GroupSizes;

                    double number = 123456789;
                    // Worked example: with "," groups of 3 and 2 decimals, 123456789 formats as
                    // "123,456,789.00", which becomes "###,###,###.00". The integer digits become
                    // optional while the decimals stay fixed, so 0.5 would format as ".50". That
                    // is why the loop further down puts back the leading "0".
                    highnum = Regex.Replace(number.ToString("N", n), "[1-9]", "#");
                }
            }

            // A scratch workbook used only to compute the totals. Its single sheet is named
            // "TwoAccountsWeb", which is also the name used to find it again after reloading.
            var workbookcreditnote = new XLWorkbook();
            var worksheetcreditnote = workbookcreditnote.Worksheets.Add("TwoAccountsWeb");
            if (creditNote.SalesInvoice.HasValue)
            {
                SalesInvoice p = ApplicationData.Get(this.FileID).SingleOrDefault<SalesInvoice>(creditNote.SalesInvoice);
                // Runs only when the credit note links to an invoice. Each group of ledger
                // transactions that share a TransactionLine becomes one worksheet row, starting at
                // row 1.
                var tx = p.GetGeneralLedgerTransactions(db);

                var items = tx.Where(x => x.TransactionLine != null).ToArray();
                int y = 1;
                foreach (var group in items.GroupBy(x => x.TransactionLine))
                {
                    var invi = db.SingleOrDefault<InventoryItem>(group.Key.GetItem());
                    var nonii = db.SingleOrDefault<NonInventoryItem>(group.Key.GetItem());
                    var iki = db.SingleOrDefault<InventoryKit>(group.Key.GetItem());
                    // Column A is the line's value: non-tax transactions, plus tax transactions
                    // with a blank TaxComponent, summed and then negated. The credit-note side in
                    // column E is summed without negation.
                    worksheetcreditnote.Cell(y, 1).Value = (double)(group.Where(x => !x.IsTaxTransaction || x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount) * -1);
                    // Column B is the quantity that the transaction line reports for this invoice.
                    worksheetcreditnote.Cell(y, 2).Value = (double)group.Key.GetQty(p);
                    string hscode = "";

                    // Each of the three item kinds is checked under its own fixed custom-field
                    // key. A later match overwrites an earlier one, so a kit's value beats a
                    // non-inventory item's, which beats an inventory item's.
                    if (invi?.CustomFields != null && invi.CustomFields.ContainsKey(Guid.Parse("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")))
                    {
                        hscode = invi.CustomFields[Guid.Parse("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
                    }
                    if (nonii?.CustomFields != null && nonii.CustomFields.ContainsKey(Guid.Parse("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")))
                    {
                        hscode = nonii.CustomFields[Guid.Parse("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
                    }
                    if (iki?.CustomFields != null && iki.CustomFields.ContainsKey(Guid.Parse("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")))
                    {
                        hscode = iki.CustomFields[Guid.Parse("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
                    }


                    string displayHscode = "";

                    // A value that does not parse as a number, including the empty string when no
                    // item matched, becomes "0". This keeps the formula below well formed.
                    if (!double.TryParse(hscode, out double k))
                    {
                        hscode = "0";
                    }
                    displayHscode = hscode;
                    string taxrate = "0";
                    // The rate comes from the last transaction in the group that carries a tax
                    // code. If none carries one, taxrate stays "0".
                    foreach (var item in group)
                    {
                        if (item.TaxCode != null)
                        {
                            var tc = ApplicationData.Get(this.FileID).SingleOrDefault<TaxCode>(item.TaxCode.Key);
                            taxrate = tc.Rate.ToString();
                        }
                    }

                    // Example: A=1000, hscode "20" and taxrate "15" give C = 1000*20% = 200 and D
                    // = (1000+200)*15% = 180. D is charged on the value plus C.
                    worksheetcreditnote.Cell(y, 3).FormulaA1 = $"=(A{y}*{displayHscode}%)";
                    worksheetcreditnote.Cell(y, 4).FormulaA1 = $"=(A{y}+C{y})*{taxrate}%";
                    y++;
                }
            }
            {
                // The credit note's lines go into columns E–H using the same rules. Rows restart
                // at 1, so invoice line n and credit-note line n share worksheet row n, and the
                // two lists need not have the same length.
                var txx = creditNote.GetGeneralLedgerTransactions(db);
                var items = txx.Where(x => x.TransactionLine != null).ToArray();
                int r = 1;
                foreach (var group in items.GroupBy(x => x.TransactionLine))
                {
                    var invi = db.SingleOrDefault<InventoryItem>(group.Key.GetItem());
                    var nonii = db.SingleOrDefault<NonInventoryItem>(group.Key.GetItem());
                    var iki = db.SingleOrDefault<InventoryKit>(group.Key.GetItem());
                    // Column E is the credit-note line value, with the same tax filter as column A
                    // but without the sign flip.
                    worksheetcreditnote.Cell(r, 5).Value = (double)group.Where(x => !x.IsTaxTransaction || x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount);

                    worksheetcreditnote.Cell(r, 6).Value = (double)group.Key.GetQty(creditNote);

                    string hscode = "";
                    if (invi?.CustomFields != null && invi.CustomFields.ContainsKey(Guid.Parse("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")))
                    {
                        hscode = invi.CustomFields[Guid.Parse("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
                    }
                    if (nonii?.CustomFields != null && nonii.CustomFields.ContainsKey(Guid.Parse("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")))
                    {
                        hscode = nonii.CustomFields[Guid.Parse("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
                    }
                    if (iki?.CustomFields != null && iki.CustomFields.ContainsKey(Guid.Parse("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")))
                    {
                        hscode = iki.CustomFields[Guid.Parse("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
                    }
                    string display_hscode = "";
                    if (!double.TryParse(hscode, out double k))
                    {
                        hscode = "0";
                    }
                    display_hscode = hscode;

                    string taxrate = "0";
                    foreach (var item in group)
                    {
                        if (item.TaxCode != null)
                        {
                            var tc = ApplicationData.Get(this.FileID).SingleOrDefault<TaxCode>(item.TaxCode.Key);
                            taxrate = tc.Rate.ToString();
                        }
                    }

                    // G and H mirror C and D: for example, E=400, hscode "20", rate "15" give G=80
                    // and H=72.
                    worksheetcreditnote.Cell(r, 7).FormulaA1 = $"=(E{r}*{display_hscode}%)";
                    worksheetcreditnote.Cell(r, 8).FormulaA1 = $"=(E{r}+G{r})*{taxrate}%";
                    r++;
                }
            }

            // The totals row sits one below the longer of the two lists. For example, 3 invoice
            // lines and 2 credit-note lines put the totals in row 4, summing rows 1–3.
            int lastrowcreditnote = worksheetcreditnote.LastRowUsed().RowNumber() + 1;

            worksheetcreditnote.Cell(lastrowcreditnote, 1).FormulaA1 = $"=SUM(A1:A{lastrowcreditnote - 1})";
            // Money totals get the highnum format. The quantity totals in B and F keep the default
            // format.
            worksheetcreditnote.Cell(lastrowcreditnote, 1).Style.NumberFormat.Format = highnum;
            worksheetcreditnote.Cell(lastrowcreditnote, 2).FormulaA1 = $"=SUM(B1:B{lastrowcreditnote - 1})";

            worksheetcreditnote.Cell(lastrowcreditnote, 3).FormulaA1 = $"=SUM(C1:C{lastrowcreditnote - 1})";
            worksheetcreditnote.Cell(lastrowcreditnote, 3).Style.NumberFormat.Format = highnum;


            worksheetcreditnote.Cell(lastrowcreditnote, 4).FormulaA1 = $"=SUM(D1:D{lastrowcreditnote - 1})";
            worksheetcreditnote.Cell(lastrowcreditnote, 4).Style.NumberFormat.Format = highnum;

            worksheetcreditnote.Cell(lastrowcreditnote, 5).FormulaA1 = $"=SUM(E1:E{lastrowcreditnote - 1})";
            worksheetcreditnote.Cell(lastrowcreditnote, 5).Style.NumberFormat.Format = highnum;

            worksheetcreditnote.Cell(lastrowcreditnote, 6).FormulaA1 = $"=SUM(F1:F{lastrowcreditnote - 1})";

            worksheetcreditnote.Cell(lastrowcreditnote, 7).FormulaA1 = $"=SUM(G1:G{lastrowcreditnote - 1})";
            worksheetcreditnote.Cell(lastrowcreditnote, 7).Style.NumberFormat.Format = highnum;

            worksheetcreditnote.Cell(lastrowcreditnote, 8).FormulaA1 = $"=SUM(H1:H{lastrowcreditnote - 1})";
            worksheetcreditnote.Cell(lastrowcreditnote, 8).Style.NumberFormat.Format = highnum;




            // A fresh GUID file name in a shared temp folder means two renders never write the
            // same file. The folder is created first if it does not exist yet.
            Guid guidcreditnote = Guid.NewGuid();
            var targetDir = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
            if (!Directory.Exists(targetDir)) Directory.CreateDirectory(targetDir);
            var filePathcreditnote = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", guidcreditnote + ".xlsx");
            XLWorkbook workbookcreditnote2 = null;
            XLWorkbook workbookCte2 = null;
            try
            {
            workbookcreditnote.SaveAs(filePathcreditnote);
            // The saved file is reopened, and every used cell is read back through
            // GetFormattedString in the loops below.
            workbookcreditnote2 = new XLWorkbook(filePathcreditnote);

            var worksheetcreditnote2 = workbookcreditnote2.Worksheet("TwoAccountsWeb");
            var lastRowcreditnote2 = worksheetcreditnote2.LastRowUsed().RowNumber();
            var lastcloumcreditnote2 = worksheetcreditnote2.LastColumnUsed().ColumnNumber();
            int j = 1;
            // Every used cell is scanned. A formatted string starting with "." or "-." that still
            // parses as a number gets its first "." replaced by "0.". For example, ".50" becomes
            // "0.50" and "-.50" becomes "-0.50". The result is then written back with highnum.
            for (int iii = 1; iii <= lastRowcreditnote2; iii++)
            {
                for (int iiii = 1; iiii <= lastcloumcreditnote2; iiii++)
                {
                    string formpekNote2 = worksheetcreditnote2.Cell(iii, j).GetFormattedString();
                    bool isNumberPekNote2 = double.TryParse(formpekNote2, out double mj);
                    if (formpekNote2.StartsWith(".") || formpekNote2.StartsWith("-."))
                    {
                        if (isNumberPekNote2)
                        {
                            var ch = new Regex(Regex.Escape("."));
                            var newText2 = ch.Replace(formpekNote2, "0.", 1);
                            // Columns 2 and 6 hold quantities and are left as they are.
                            switch (j)
                            {
                                case 2:
                                    break;
                                case 6:
                                    break;
                                default:
                                    {
                                        worksheetcreditnote2.Cell(iii, j).Value = newText2;
                                        worksheetcreditnote2.Cell(iii, j).Style.NumberFormat.Format = highnum;
                                        break;
                                    }
                            }
                        }
                    }
                    j++;
                }
                j = 1;
            }

            // The repaired workbook is saved over the same temp file and loaded again. Only its
            // last used row, the totals row, is read.
            workbookcreditnote2.SaveAs(filePathcreditnote);
            workbookCte2 = new XLWorkbook(filePathcreditnote);
            var worksheetTe2 = workbookCte2.Worksheet(1);

            var lastrowTe2 = worksheetTe2.LastRowUsed().RowNumber();
            // This is the only product row, numbered "1". Its cells come in the order A, B, D, C,
            // E, F, H, G, so each side's D/H value is shown before its C/G value. The reference
            // and description are HTML-encoded; the numbers are written as formatted.
            string obss = $"<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{"1"}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(salesReference)}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(description)}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 1).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 2).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 4).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 3).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 5).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 6).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 8).GetFormattedString()}</td> <td class=\"tg-0pky\">{worksheetTe2.Cell(lastrowTe2, 7).GetFormattedString()}</td> </tr>";
            tableRowHtmlProducts.Add(obss);
            }
            finally
            {
            workbookCte2?.Dispose();
            workbookcreditnote2?.Dispose();
            workbookcreditnote.Dispose();
            // The temp file is deleted once the totals have been read or reading has failed.
            // Nothing here removes the folder.
            if (File.Exists(filePathcreditnote)) { File.Delete(filePathcreditnote); }
            }

            string result = "";

            // The page template is read from the application's Data folder on every request. If
            // the file is absent, result stays empty and only the print script is written.
            string targetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.7.html");

            if (File.Exists(targetPath))
            {
                string htmltexts = File.ReadAllText(targetPath);

                // The arguments fill template placeholders {0} to {10} in order. Because
                // string.Format is used, any literal brace in the template must be doubled.
                // vehicleDetail and the product rows are passed without encoding, since they are
                // already HTML.
                result = string.Format(htmltexts,
                    System.Net.WebUtility.HtmlEncode(vendorName),
                    System.Net.WebUtility.HtmlEncode(vendorGstin),
                    System.Net.WebUtility.HtmlEncode(vendorAddress),
                    System.Net.WebUtility.HtmlEncode(customerName),
                    System.Net.WebUtility.HtmlEncode(customerGstin),
                    System.Net.WebUtility.HtmlEncode(customerAddress),
                    vehicleDetail,
                    System.Net.WebUtility.HtmlEncode(creditnoteReference),
                    System.Net.WebUtility.HtmlEncode(creditnoteReferenceIssueDate),
                    System.Net.WebUtility.HtmlEncode(creditnoteReferencedisplaydate),
                    string.Join("", tableRowHtmlProducts));

                #region remove script tag
                // Any script element in the filled template is removed. The print script is
                // written after this point, so it is not affected.
                var regex = new Regex(@"<script[^>]*>[\s\S]*?</script>");
                result = regex.Replace(result, "");
                #endregion
            }

            // The filled template is wrapped in a div with the mushakPrint class.
            using (HttpFramework.Html.Div mushakPrint = base.Div(class_: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                this.Write(result);

                // The script finds table buttons whose text is "Print" or "মুদ্রণ" and replaces
                // each with a button that calls printDivMushak. That function joins the inner HTML
                // of every .htmlTemplateMushak_6_7 element, adding a page break after each. It
                // writes the result into a new window, prints it and closes the window.
                this.Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_7')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
