/*
 * Renders a printable Mushak 6.8 page for one Mushak68 record. It uses the record's debit note and
 * that note's purchase invoice, along with business and supplier details. Per-line amounts,
 * quantities, price formulas and VAT formulas for both documents go into a temporary ClosedXML
 * worksheet, where a totals row sums them. The workbook is saved and reloaded so leading-dot
 * numbers can be rewritten, then reloaded again so the totals row can be read as formatted text.
 * Those totals, with the header details, fill a language-specific HTML template. The page then
 * gets a script that replaces the Print button with a Mushak print button.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection.Metadata;
using System.Text.RegularExpressions;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using static TwoAccountsWebdotNet.Model.DateAndNumberFormat;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak68s {
    using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;
	[ProtoBuf.ProtoContract]
	internal sealed class Mushak68View : NakedView<Mushak68> {

		/// <summary>
		/// Uses the stored record's Reference as the title, or null when the key matches no
		/// Mushak68.
		/// </summary>
		internal override string GetTitle() {
			var o = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).SingleOrDefault<Mushak68>(this.Key);
			return o?.Reference;
		}

		/// <summary>
		/// The edit form targets the same file and key as this view.
		/// </summary>
		protected override Form GetEditHandler() {
			return new Mushak68Form() {
				FileID = this.FileID,
				Key = this.Key
			};
		}

		/// <summary>
		/// Produces no output at all when the record is missing or has no linked debit note.
		/// </summary>
		protected override void InnerGet3(Mushak68 o, string name) {
			// Return if order does not exists
			if (o is null || !o.DebitNote.HasValue) { return; }

			var bd = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).Single<BusinessDetails>();
			var businessName = bd.Name ?? "";
			string businessBinNumber = "";
			var businessAddress = bd.Address ?? "";

			/* BusinessDetails Bin CustomField */
			if (bd.CustomFields is not null) {
				// If several custom fields match, the last match wins; without a match,
				// businessBinNumber stays empty.
				foreach (var cf in bd.CustomFields) {
					if (cf.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d") {
						businessBinNumber = cf.Value.ToString();
					}
				}
			}

			var bc = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).Single<BaseCurrency>();
			var currencyDP = bc.DecimalPlaces.ToString();
			if (string.IsNullOrWhiteSpace(currencyDP)) {
				currencyDP = "2";
			}

			var customerName = "";
			var customerBinNumber = "";
			var customerAddress = "";


			/* Invoice To Details Section Of up or down Customer and Site */
			if (TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).SingleOrDefault<Supplier>(o.Supplier) is not null && o.Supplier.HasValue) {

				// Customer name, BIN and address stay empty unless the record names a supplier
				// that exists in the file.
				var s = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).SingleOrDefault<Supplier>(o.Supplier.Value);

				customerName = s.Name ?? "";

				/* Customer Bin CustomField */
				if (s.CustomFields is not null) {
					foreach (var cf in s.CustomFields) {
						if (cf.Key.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40") {
							customerBinNumber = cf.Value.ToString();
						}
					}
				}
				customerAddress = s.Address ?? "";

			}

			var extraLines = "";

			if (o.CustomFields is not null) {
				foreach (var cf in o.CustomFields) {

					// Only a non-blank value for this custom-field key yields a visible row, and
					// that value is HTML-encoded because extraLines is inserted into the template
					// unencoded.
					if (cf.Key.ToString() == "c9eb593f-a9e4-4918-8136-7b8105f3f009" && !string.IsNullOrWhiteSpace(cf.Value.ToString())) {

						extraLines = $@"<tr> <td class=""tg-zv4m""></td> <td class=""tg-zv4m"" colspan=""2""><span style=""font-weight:700;font-style:normal"">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=""tg-zv4m"" colspan=""4"">{WebUtility.HtmlEncode(cf.Value.ToString())}</td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td> </tr>";
					}
				}
			}

			if (string.IsNullOrWhiteSpace(extraLines)) {
				// With no value, a hidden row with the same label and cell layout is emitted
				// instead, so the template always receives row markup.
				extraLines = $@"<tr style=""display: none;""> <td class=""tg-zv4m""></td> <td class=""tg-zv4m"" colspan=""2""><span style=""font-weight:700;font-style:normal"">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=""tg-zv4m"" colspan=""4""></td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td> <td class=""tg-zv4m""></td>  </tr>";
			}

			var dn = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).SingleOrDefault<DebitNote>(o.DebitNote);

			// A debit note without a purchase invoice ends rendering here, so nothing is written.
			if (!dn.PurchaseInvoice.HasValue) { return; }

			var p = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID).SingleOrDefault<PurchaseInvoice>(dn.PurchaseInvoice);


			// When the reference is blank, the null left operand concatenates as empty, so only
			// the short date remains.
			var invoiceNumber = (!string.IsNullOrWhiteSpace(dn.Reference) ? dn.Reference + " — " : null) + dn.IssueDate.ToShortDateString();
			var invoiceDate = dn.IssueDate.ToLocalShortDisplayString();

			var printDate = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");

			var salesInvoiceNumber = (!string.IsNullOrWhiteSpace(p.Reference) ? p.Reference + " — " : null) + p.IssueDate.ToShortDateString();

			var additionDetails = dn.GetDescriptionOrNull();

			var DesExcel = new List<string>();

			var database = TwoAccountsWebdotNet.ApplicationData.Get(this.FileID);
			var localDateNumberFormat = database.Single<DateAndNumberFormat>();
			var formatLocalToMillion = "";

			if (!string.IsNullOrWhiteSpace(localDateNumberFormat.NumberFormat)) {

				var numberFormatParts = new NumberFormatParts();

				/* Local To Million */
				using (var ms = new MemoryStream(Convert.FromBase64String(localDateNumberFormat.NumberFormat))) {

					// The stored number format is Base64 text holding a ProtoBuf
					// NumberFormatParts, which supplies the group separator and group sizes.
					numberFormatParts = ProtoBuf.Serializer.Deserialize<NumberFormatParts>(ms);

					var numberFormat = new NumberFormatInfo();
					numberFormat.NumberDecimalDigits = Convert.ToInt32(bc.DecimalPlaces);
					numberFormat.NumberDecimalSeparator = ".";
					numberFormat.NumberGroupSeparator = numberFormatParts.GroupSeparator;
					numberFormat.NumberGroupSizes = numberFormatParts.GroupSizes;



					double number = 123456789;
					// Formats a sample number with those settings and turns each digit 1 to 9 into
					// '#', giving an Excel format mask. With separator "," and group sizes {3,2}
					// at 2 decimals, 123456789 becomes "12,34,56,789.00" and then
					// "##,##,##,###.00". The mask stays empty when no number format is stored.
					formatLocalToMillion = System.Text.RegularExpressions.Regex.Replace(number.ToString("N", numberFormat), "[1-9]", "#");

				}

			}

			var workbook = new ClosedXML.Excel.XLWorkbook();
			var wSheet = workbook.Worksheets.Add("TwoAccountsWeb");


			if (dn.PurchaseInvoice.HasValue) {

				var purchaseInvoice = database.SingleOrDefault<PurchaseInvoice>(dn.PurchaseInvoice);
				var glPI = purchaseInvoice.GetGeneralLedgerTransactions(database);
				var glsPI = glPI.Where(x => x.TransactionLine != null).ToArray();

				var sequenceP = 1;
				// Columns A to D hold the purchase invoice, with one row per transaction line,
				// starting at row 1.
				foreach (var g in glsPI.GroupBy(x => x.TransactionLine)) {

					var item = database.SingleOrDefault<InventoryItem>(g.Key.GetItem());
					var nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(g.Key.GetItem());
					var inventoryKits = database.SingleOrDefault<InventoryKit>(g.Key.GetItem());

					// Sums every non-tax posting plus tax postings with a blank TaxComponent for
					// this line.
					wSheet.Cell(sequenceP, 1).Value = g.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
					wSheet.Cell(sequenceP, 2).Value = g.Key.GetQty(purchaseInvoice);

					var customFieldUnitPrice = "";

					// Unit-price custom fields are checked in the order inventory item,
					// non-inventory item, kit, so a later match overrides an earlier one.
					if (item?.CustomFields != null && item.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))) {
						customFieldUnitPrice = item.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
					}

					if (nonInventoryItem?.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))) {
						customFieldUnitPrice = nonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
					}

					if (inventoryKits?.CustomFields != null && inventoryKits.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))) {
						customFieldUnitPrice = inventoryKits.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
					}

					var customFieldUnitPriceFormat = "";

					// A missing or non-numeric value becomes "0", which keeps the formula below
					// valid and makes column C zero.
					if (!double.TryParse(customFieldUnitPrice, out double parsedValue)) {
						customFieldUnitPrice = "0";
					}

					customFieldUnitPriceFormat = customFieldUnitPrice;

					var taxRate = "0";

					// The rate comes from the last posting in the group that carries a tax code;
					// "0" remains if none does.
					foreach (var taxItem in g) {

						if (taxItem.TaxCode != null) {

							var taxCode = database.SingleOrDefault<TaxCode>(taxItem.TaxCode.Key);

							taxRate = taxCode.GetTaxRateMushak().ToString();

						}

					}



					wSheet.Cell(sequenceP, 3).FormulaA1 = $"=(A{sequenceP}*{customFieldUnitPriceFormat}%)"; // unit price in taka
					// VAT is charged on value plus supplementary duty. With A=1000, C=50 and a
					// rate of 15, D=157.5. If no posting has a tax code, taxRate stays "0".
					wSheet.Cell(sequenceP, 4).FormulaA1 = $"=(A{sequenceP}+C{sequenceP})*{taxRate}%"; // vat amount


					sequenceP++;


				}

			}

			var lines = dn.GetGeneralLedgerTransactions(database);
			var glDn = lines.Where(x => x.TransactionLine != null).ToArray();

			// Columns E to H use the same layout for the debit note and also start at row 1, so
			// both documents share rows and the longer one sets the row count.
			var sequence = 1;
			foreach (var g in glDn.GroupBy(x => x.TransactionLine)) {

				var item = database.SingleOrDefault<InventoryItem>(g.Key.GetItem());
				var nonInventoryItem = database.SingleOrDefault<NonInventoryItem>(g.Key.GetItem());
				var inventoryKits = database.SingleOrDefault<InventoryKit>(g.Key.GetItem());


				// Debit note amounts are negated so they show as positive values beside the
				// invoice amounts.
				wSheet.Cell(sequence, 5).Value = g.Where(x => !x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount) * -1;
				wSheet.Cell(sequence, 6).Value = g.Key.GetQty(dn);

				var customFieldUnitPrice = "";

				if (item?.CustomFields != null && item.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))) {
					customFieldUnitPrice = item.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
				}

				if (nonInventoryItem?.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))) {
					customFieldUnitPrice = nonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
				}

				if (inventoryKits?.CustomFields != null && inventoryKits.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))) {
					customFieldUnitPrice = inventoryKits.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
				}


				var customFieldUnitPriceFormat = "";

				if (!double.TryParse(customFieldUnitPrice, out double parsedValue)) {
					customFieldUnitPrice = "0";
				}

				customFieldUnitPriceFormat = customFieldUnitPrice;

				var taxRate = "0";

				foreach (var taxItem in g) {

					if (taxItem.TaxCode != null) {

						var taxCode = database.SingleOrDefault<TaxCode>(taxItem.TaxCode.Key);

						taxRate = taxCode.GetTaxRateMushak().ToString();

					}

				}

				wSheet.Cell(sequence, 7).FormulaA1 = $"=(E{sequence}*{customFieldUnitPriceFormat}%)"; // unit price in taka
				wSheet.Cell(sequence, 8).FormulaA1 = $"=(E{sequence}+G{sequence})*{taxRate}%"; // vat amount

				sequence++;


			}



			// The totals row sits one below the last used row, and each column sums rows 1 to
			// lastRow-1.
			var lastRow = wSheet.LastRowUsed().RowNumber() + 1;
			wSheet.Cell(lastRow, 1).FormulaA1 = $"=SUM(A1:A{lastRow - 1})";

			// The thousands mask goes on amount and VAT totals (A, C, D, E, G, H). The quantity
			// totals in B and F keep the default format.
			wSheet.Cell(lastRow, 1).Style.NumberFormat.Format = formatLocalToMillion;


			wSheet.Cell(lastRow, 2).FormulaA1 = $"=SUM(B1:B{lastRow - 1})";
			wSheet.Cell(lastRow, 3).FormulaA1 = $"=SUM(C1:C{lastRow - 1})";

			wSheet.Cell(lastRow, 3).Style.NumberFormat.Format = formatLocalToMillion;

			wSheet.Cell(lastRow, 4).FormulaA1 = $"=SUM(D1:D{lastRow - 1})";

			wSheet.Cell(lastRow, 4).Style.NumberFormat.Format = formatLocalToMillion;

			wSheet.Cell(lastRow, 5).FormulaA1 = $"=SUM(E1:E{lastRow - 1})";

			wSheet.Cell(lastRow, 5).Style.NumberFormat.Format = formatLocalToMillion;

			wSheet.Cell(lastRow, 6).FormulaA1 = $"=SUM(F1:F{lastRow - 1})";
			wSheet.Cell(lastRow, 7).FormulaA1 = $"=SUM(G1:G{lastRow - 1})";

			wSheet.Cell(lastRow, 7).Style.NumberFormat.Format = formatLocalToMillion;

			wSheet.Cell(lastRow, 8).FormulaA1 = $"=SUM(H1:H{lastRow - 1})";

			wSheet.Cell(lastRow, 8).Style.NumberFormat.Format = formatLocalToMillion;


			/* Save File */

			var TempFile = Guid.NewGuid();

			var TwoAccountsWebdotNetDirectoryPath = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
			if (!Directory.Exists(TwoAccountsWebdotNetDirectoryPath)) {
				Directory.CreateDirectory(TwoAccountsWebdotNetDirectoryPath);
			}
			// A GUID file name keeps concurrent requests from sharing a temp workbook.
			string ExcelFile = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", TempFile + ".xlsx");

			workbook.SaveAs(ExcelFile);



			/* Save File As Xlsx File Reformatting */
			var workbookXlsx = new ClosedXML.Excel.XLWorkbook(ExcelFile);
			var worksheetXlsx = workbookXlsx.Worksheet(1);


			var lastColumn = worksheetXlsx.LastColumnUsed().ColumnNumber();
			var lastRow2 = worksheetXlsx.LastRowUsed().RowNumber();

			for (var i3 = 1; i3 <= lastRow2; i3++) {
				for (var j3 = 1; j3 <= lastColumn; j3++) {

					var cellFormattedString = worksheetXlsx.Cell(i3, j3).GetFormattedString();

					bool isNumeric = double.TryParse(cellFormattedString, out var n);

					/* Minus . sign */
					if (cellFormattedString.StartsWith(".") || cellFormattedString.StartsWith("-.")) {

						if (isNumeric) {

							System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("."));

							string resultString;
							resultString = rgx.Replace(cellFormattedString, "0.", 1);

							// Quantity columns B and F are left unchanged; continue here moves on
							// to the next column. Other columns get the zero-prefixed text and the
							// mask.
							switch (j3) {

								case 2:
									continue;
								case 6:
									continue;

								default:
									worksheetXlsx.Cell(i3, j3).Value = resultString;
									worksheetXlsx.Cell(i3, j3).Style.NumberFormat.Format = formatLocalToMillion;
									break;
							}

						}


					}

				}
			}

			workbookXlsx.SaveAs(ExcelFile);



			// The workbook is loaded once more after the rewrite, so the totals row is read with
			// the rewritten values.
			var workbook2 = new ClosedXML.Excel.XLWorkbook(ExcelFile);
			var worksheet2 = workbook2.Worksheet(1);

			var lastRow3 = worksheet2.LastRowUsed().RowNumber();


			// Emits one summary row: a fixed serial 1, the purchase invoice reference, the debit
			// note description, then the totals in column order A, B, D, C, E, F, H, G.
			var rowHtml = $@"<tr> <td class=""tg-0pky"" style=""text-align: center;"">{1}</td> <td class=""tg-0pky"" style=""text-align: left;"">{WebUtility.HtmlEncode(salesInvoiceNumber)}</td> <td class=""tg-0pky"" style=""text-align: left;"">{WebUtility.HtmlEncode(additionDetails)}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 1).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 2).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 4).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 3).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 5).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 6).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 8).GetFormattedString()}</td> <td class=""tg-0pky"">{worksheet2.Cell(lastRow3, 7).GetFormattedString()}</td> </tr>";

			DesExcel.Add(rowHtml);


			// The temp workbook is removed once its totals have been read into HTML.
			if (File.Exists(ExcelFile)) {
				File.Delete(ExcelFile);
			}


			string html = "";
			var htmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.8_en.html");

			// Uses the Bengali template when the current language is "bn" and the English one
			// otherwise.
			if (Languages.GetLanguage() == "bn") {
				htmlFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.8_bn.html");
			}

			if (File.Exists(htmlFile)) {
				var _text = File.ReadAllText(htmlFile);
				// The template must take placeholders {0} to {10} in this argument order. Every
				// value except extraLines and the pre-built row HTML is HTML-encoded here.
				html = string.Format(_text, WebUtility.HtmlEncode(businessName), WebUtility.HtmlEncode(businessBinNumber), WebUtility.HtmlEncode(businessAddress), WebUtility.HtmlEncode(customerName), WebUtility.HtmlEncode(customerBinNumber), WebUtility.HtmlEncode(customerAddress), extraLines, WebUtility.HtmlEncode(invoiceNumber), WebUtility.HtmlEncode(invoiceDate), WebUtility.HtmlEncode(printDate), string.Join("", DesExcel));

				/* Remove scripts */
				Regex regex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
				// Script blocks are stripped from the filled template; the only script on the page
				// is the one written below.
				html = regex.Replace(html, "");

			}

			using (var div = this.Div(@class: "mushakPrint", style: "padding: 30px;width: 0px;")) {

				// If the template file is missing, html is empty and only the print script is
				// written.
				this.Write(html);

				// Replaces each table button labelled Print, in English or Bengali, with a button
				// that calls printDivMushak. That function joins the inner HTML of every
				// .htmlTemplateMushak_6_8 element with page breaks, prints it in a new window and
				// closes the window.
				this.Write(@"<script type=""text/javascript"">" +

					"Array.from(document.querySelectorAll('td button')).forEach((element, index) => { " +
					"if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { " +
					"element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + @Strings.PrintMushak + "</button>'); " +
					"element.remove() } }); " +

					"/* print */ " +
					"function printDivMushak() { " +

					"var printContents = ''; " +
					"Array.from(document.querySelectorAll('.htmlTemplateMushak_6_8')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); " +
					"var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); " +
					"winPrint.document.write(printContents); " +
					"winPrint.document.close(); " +
					"winPrint.focus(); " +
					"winPrint.print(); " +
					"winPrint.close(); " +
					"}" +

					"</script>");



			}
		}
	}
}
