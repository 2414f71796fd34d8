/*
 * Renders the printable Mushak66 certificate for one record that names both a supplier and a
 * purchase invoice. InnerGet3 collects the business's own name, address and supplierTIN custom
 * field, the selected supplier's details and any received Mushak63 number and date. It then groups
 * the invoice's general ledger entries by transaction line and writes one worksheet row of
 * formulas per group, plus a SUM row. The workbook goes to a temp file, and the totals are read
 * back as formatted strings. These are HTML-encoded into rows, merged with a template file and
 * written out with a script that swaps the page's Print button for one that prints the
 * certificate.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak66s;

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using static TwoAccountsWebdotNet.Extensions;
using ZaldaFen.Extensions;
using static System.IO.File;
using System.IO;
using MimeKit;
using System.Net.Mail;
using HttpFramework.Html;
using Attributes;
using ClosedXML.Excel;

[ProtoContract]
internal sealed class Mushak66View : NakedView<Mushak66>
{
	/// <summary>
	/// The title is the record's Reference, or null when no record with this Key exists.
	/// </summary>
	internal override string GetTitle() => ApplicationData.Get(FileID).SingleOrDefault<Mushak66>(this.Key)?.Reference;

	protected override Form GetEditHandler() => new Mushak66Form { FileID = this.FileID, Key = this.Key };

	/// <summary>
	/// Writes nothing when the record is missing, lacks a supplier or purchase invoice, or the
	/// invoice has no ledger entries tied to a transaction line.
	/// </summary>
	protected override void InnerGet3(Mushak66 o, String name)
	{
		if(o== null)
		{
			return;
		}
		if(!o.Supplier.HasValue || !o.PurchaseInvoice.HasValue)
		{
			return;
		}
		// Single expects exactly one BusinessDetails in the file. The business fills the supplier
		// fields of the certificate, and the selected Supplier fills the customer fields.
		var businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();
		var supplierName = businessDetails.Name ?? "";
		var supplierTIN = "";
		var supplierAddress = businessDetails.Address ?? "";
		if (businessDetails.CustomFields != null)
		{
			foreach (var keyValuePair in businessDetails.CustomFields)
			{
				// Custom field keys are compared by their string form. If no key matches,
				// supplierTIN stays empty.
				if (keyValuePair.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
				{
					supplierTIN = keyValuePair.Value.ToString();
				}
			}
		}

		var resultValue = ApplicationData.Get(FileID).Single<BaseCurrency>();
		var decimalPlaceValue = resultValue.DecimalPlaces.ToString();
		if (string.IsNullOrWhiteSpace(decimalPlaceValue))
		{
			decimalPlaceValue = "2";
		}

		var customerName = "";
		var customerTIN = "";
		var customerAddress = "";
		if (o.Supplier.HasValue && o.Supplier.HasValue)
		{
			var obj = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier.Value);
			customerName = obj.Name ?? "";
			if (obj.CustomFields != null)
			{
				foreach (var keyValuePair in obj.CustomFields)
				{
					if (keyValuePair.Key.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")
					{
						customerTIN = keyValuePair.Value.ToString();
					}
				}
			}
			customerAddress = obj.Address ?? "";
		}

		var documentNumber = o.Reference;
		var issueDate = o.Date.ToLocalShortDisplayString();
		var printedDate = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");

		var receivedMushakNumber = "";
		var receivedIssueDate = "";
		// The received number and date are filled only when Mushak63Received is set, and a blank
		// number is stored as null rather than an empty string.
		if (o.Mushak63Received)
		{
			receivedMushakNumber = string.IsNullOrWhiteSpace(o.Mushak63ReceivedNumber) ? null : o.Mushak63ReceivedNumber;
			receivedIssueDate = o.Mushak63ReceivedIssueDate.ToLocalShortDisplayString();
		}

		var tAWDataBase = ApplicationData.Get(FileID);
		var paymentReceive = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(o.PurchaseInvoice);
		// Ledger entries come from the purchase invoice. Only entries with a TransactionLine are
		// kept, because the grouping below uses it as the key.
		var generalLedgerTransaction = paymentReceive.GetGeneralLedgerTransactions(tAWDataBase);

		var transactions = generalLedgerTransaction.Where(x => x.TransactionLine != null).ToArray();

		// With no such entries, no workbook or HTML is produced.
		if (transactions == null || !transactions.Any())
		{
			return;
		}
		var rowList = new List<string>();
		var mushaks = ApplicationData.Get(FileID).OfType<Mushak66>().ToArray();

		// generage xlsx template

				var dateAndNumberFormat = tAWDataBase.Single<DateAndNumberFormat>();
				String numberFormat = "";
				// Builds an Excel number format that follows the file's digit grouping. The number
				// 123456789 is formatted with the stored separator, the group sizes and the base
				// currency's decimal places, and then every nonzero digit becomes #. With
				// separator ',', sizes {3} and 2 decimals, this gives '123,456,789.00', then
				// '###,###,###.00'. Without a stored format, numberFormat stays empty.
				if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
				{
					using (var ms = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
					{
						var numberFormatParts = ProtoBuf.Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);
						NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
						numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(resultValue.DecimalPlaces);
						numberFormatInfo.NumberDecimalSeparator = ".";
						numberFormatInfo.NumberGroupSeparator = numberFormatParts.GroupSeparator;
						numberFormatInfo.NumberGroupSizes = numberFormatParts.GroupSizes;
						numberFormat = Regex.Replace(123456789.ToString("N", numberFormatInfo), "[1-9]", "#");
					}
				}

				using var workbook = new XLWorkbook();
				var sheet = workbook.Worksheets.Add("TwoAccountsWeb");
				// rowIndex is both the sheet row and the serial number in column 1. There is no
				// header row, so item rows start at row 1.
				int rowIndex = 1;

				Decimal? supplyValue = null;
				Decimal? vatValue = null;

				// Each TransactionLine group becomes one sheet row holding the combined ledger
				// amounts of that invoice line.
				foreach (var transactionsGroup in transactions.GroupBy(x => x.TransactionLine))
				{
					// The same item key is tried as an inventory item, a non-inventory item and a
					// kit; whichever exists supplies the percentage custom field.
					var inventoryItem = tAWDataBase.SingleOrDefault<InventoryItem>(transactionsGroup.Key.GetItem());
					var nonInventoryItem = tAWDataBase.SingleOrDefault<NonInventoryItem>(transactionsGroup.Key.GetItem());
					var kit = tAWDataBase.SingleOrDefault<InventoryKit>(transactionsGroup.Key.GetItem());
					// row generate

					sheet.Cell(rowIndex, 1).Value = rowIndex.ToString();
					sheet.Cell(rowIndex, 2).Value = customerName;
					sheet.Cell(rowIndex, 3).Value = customerTIN;
					sheet.Cell(rowIndex, 4).Value = receivedMushakNumber;
					sheet.Cell(rowIndex, 5).Value = receivedIssueDate;

					// Supply value sums the non-tax entries plus any tax entries without a
					// TaxComponent, and VAT value sums the tax entries that have one. For example,
					// entries of 1000 (non-tax) and 150 (tax with a component) give a supply value
					// of 1000 and a VAT value of 150.
					supplyValue = transactionsGroup.Where(x=>!x.IsTaxTransaction || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
					vatValue = transactionsGroup.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount);

					String supplierNationalBoardRevenueSD = "";
					// Later checks overwrite earlier ones, so a kit's field takes precedence over
					// a non-inventory item's, which takes precedence over an inventory item's.
					if(inventoryItem != null && inventoryItem.CustomFields != null && inventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")))
					{
						supplierNationalBoardRevenueSD = inventoryItem.CustomFields[new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")];
					}
					if (nonInventoryItem != null && nonInventoryItem.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")))
					{
						supplierNationalBoardRevenueSD = nonInventoryItem.CustomFields[new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")];
					}
					if (kit != null && kit.CustomFields != null && kit.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")))
					{
						supplierNationalBoardRevenueSD = kit.CustomFields[new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")];
					}
					double supplierNationalBoardRevenueSDValue;
					string supplierNationalBoardRevenueSDFinal = "";
					// A missing or non-numeric percentage becomes "0", which keeps the column F
					// formula valid. A value that does parse is used as its original text, not as
					// the parsed double.
					if (!double.TryParse(supplierNationalBoardRevenueSD, out supplierNationalBoardRevenueSDValue))
					{
						supplierNationalBoardRevenueSD = "0";
					}
					supplierNationalBoardRevenueSDFinal = supplierNationalBoardRevenueSD;

					String vatRate = "";
					// The rate comes from the last entry in the group that carries a tax code. If
					// no entry has one, vatRate is set to 0.
					foreach (var tAWTransaction in transactionsGroup)
					{
						if (tAWTransaction.TaxCode != null)
						{
							var taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(tAWTransaction.TaxCode.Key);
							vatRate = taxCode.Rate.ToString();
						}
					}
					if (string.IsNullOrWhiteSpace(vatRate))
					{
						vatRate = "0";
					}

					// Column F holds supply plus that percentage of it, written with literal
					// numbers. For supply 1000 and a percentage of 10, the formula is
					// =1000+(1000*10%), which gives 1100.
					sheet.Cell(rowIndex, 6).FormulaA1 = $"={supplyValue?.ToString(CultureInfo.InvariantCulture)}+({supplyValue?.ToString(CultureInfo.InvariantCulture)}*{supplierNationalBoardRevenueSDFinal}%)";
					sheet.Cell(rowIndex, 6).Style.NumberFormat.Format = numberFormat;

					// Column G applies the tax rate to column F of the same row. With F1 at 1100
					// and a rate of 15, the formula is =F1*15%, which gives 165.
					sheet.Cell(rowIndex, 7).FormulaA1 = $"=F{rowIndex}*{vatRate}%";
					sheet.Cell(rowIndex, 7).Style.NumberFormat.Format = numberFormat;

					sheet.Cell(rowIndex, 8).FormulaA1 = $"=F{rowIndex}*{vatRate}%";
					sheet.Cell(rowIndex, 8).Style.NumberFormat.Format = numberFormat;

					rowIndex++;
				}
				// last line
				var lastRow = sheet.LastRowUsed().RowNumber()+1;

				// The total row is the first row after the last used one, and its SUM ranges cover
				// rows 1 through the row above it. For example, three item rows in rows 1–3 give
				// =SUM(F1:F3) in row 4.
				sheet.Cell(lastRow, 6).FormulaA1 = $"=SUM(F1:F{lastRow-1})";
				sheet.Cell(lastRow, 6).Style.NumberFormat.Format = numberFormat;

				sheet.Cell(lastRow, 7).FormulaA1 = $"=SUM(G1:G{lastRow-1})";
				sheet.Cell(lastRow, 7).Style.NumberFormat.Format = numberFormat;

				sheet.Cell(lastRow, 8).FormulaA1 = $"=SUM(H1:H{lastRow-1})";
				sheet.Cell(lastRow, 8).Style.NumberFormat.Format = numberFormat;

				// xlsx to html row template conversation

				var id = Guid.NewGuid();
				// The workbook is saved under a new GUID name in a TwoAccountsWebdotNet temp
				// folder, which is created when absent. The file is deleted once the HTML rows are
				// built.
				var folder = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
				if (!Directory.Exists(folder))
					Directory.CreateDirectory(folder);
				var xlsFile = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", $"{id}.xlsx");
				workbook.SaveAs(xlsFile);

				try
				{
				using var wb = new XLWorkbook(xlsFile);
				var worksheet = wb.Worksheet(1);
				var rowCount = worksheet.RowsUsed().Count();
				var columnCount = worksheet.LastColumnUsed().ColumnNumber();
				var lastRowNumber = worksheet.LastRowUsed().RowNumber();

				// The totals are read as display strings in numberFormat from the sheet's last
				// used row, whose number comes from the saved copy.
				var supplyValueFinal = sheet.Cell(lastRowNumber, 6).GetFormattedString();
				var vatValueFinal = sheet.Cell(lastRowNumber, 7).GetFormattedString();
				var totalValueFinal = sheet.Cell(lastRowNumber, 8).GetFormattedString();
				var supplyValueTotal = sheet.Cell(lastRowNumber, 6).GetFormattedString();
				var vatValueTotal = sheet.Cell(lastRowNumber, 7).GetFormattedString();
				var totalValueTotal = sheet.Cell(lastRowNumber, 8).GetFormattedString();

				// A format such as '###,###,###.00' drops the leading zero, so 0.5 shows as '.50'.
				// Replacing only the first dot with '0.' gives '0.50', and '-.50' becomes '-0.50'.
				if (supplyValueFinal.StartsWith(".") || supplyValueFinal.StartsWith("-."))
				{
					Regex regex = new Regex(Regex.Escape("."));
					string original = supplyValueFinal;
					string replaced = regex.Replace(supplyValueFinal, "0.", 1);
					supplyValueFinal = replaced;
				}
				if (vatValueFinal.StartsWith(".") || vatValueFinal.StartsWith("-."))
				{
					Regex regex = new Regex(Regex.Escape("."));
					string original = vatValueFinal;
					string replaced = regex.Replace(vatValueFinal, "0.", 1);
					vatValueFinal = replaced;
				}
				if (totalValueFinal.StartsWith(".") || totalValueFinal.StartsWith("-."))
				{
					Regex regex = new Regex(Regex.Escape("."));
					string original = totalValueFinal;
					string replaced = regex.Replace(totalValueFinal, "0.", 1);
					totalValueFinal = replaced;
				}


				// The total row reuses the zero-corrected strings, so both HTML rows show the same
				// figures.
				supplyValueTotal = supplyValueFinal;
				vatValueTotal = vatValueFinal;
				totalValueTotal = totalValueFinal;

				// All values are HTML-encoded before insertion. The whole invoice is shown as a
				// single certificate row numbered 1 with the summed figures, followed by a bold
				// Total row.
				string row1 = $@"<tr> <td class=""tg-0pky"" style=""text-align: center;"">{"1"}</td> <td class=""tg-0pky"">{System.Net.WebUtility.HtmlEncode(customerName)}</td> <td class=""tg-0pky"">{System.Net.WebUtility.HtmlEncode(customerTIN)}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(receivedMushakNumber)}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(receivedIssueDate)}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(supplyValueFinal)}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(vatValueFinal)}</td> <td class=""tg-0pky"" style=""text-align: end;"">{System.Net.WebUtility.HtmlEncode(vatValueFinal)}</td> </tr>";
				rowList.Add(row1);

				string row2 = $@"<tr> <td class=""tg-0pky"" colspan=""5"" style=""font-weight:700;font-style:normal;text-align: end;"">Total :</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{System.Net.WebUtility.HtmlEncode(supplyValueTotal)}</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{System.Net.WebUtility.HtmlEncode(vatValueTotal)}</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{System.Net.WebUtility.HtmlEncode(totalValueTotal)}</td></td> </tr>";
				rowList.Add(row2);
				}
				finally
				{
				// delete xlsx file
				if (File.Exists(xlsFile))
				{
					File.Delete(xlsFile);
				}
				}

				String xlsxToHtmlTemplete = "";

				// The template is read from the Data folder under the app's base directory and
				// filled with string.Format. Placeholders 0–4 take the business name, address,
				// supplierTIN, record reference and issue date, and 5 takes the joined rows, so
				// literal braces in the template must be doubled. Without the file, only the
				// script is written.
				var xlfxToHtmlTempleteFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.6.html");
				if (File.Exists(xlfxToHtmlTempleteFile))
				{
					var xlsxToHtmlTempleteText = File.ReadAllText(xlfxToHtmlTempleteFile);
					xlsxToHtmlTemplete = string.Format(xlsxToHtmlTempleteText, System.Net.WebUtility.HtmlEncode(supplierName), System.Net.WebUtility.HtmlEncode(supplierAddress), System.Net.WebUtility.HtmlEncode(supplierTIN), System.Net.WebUtility.HtmlEncode(documentNumber), System.Net.WebUtility.HtmlEncode(issueDate), string.Join("", rowList));
					// Script blocks are removed from the filled template; the only script this
					// view needs is written separately below.
					Regex regex = new Regex(@"<script[^>]*>[\s\S]*?</script>");
					xlsxToHtmlTemplete = regex.Replace(xlsxToHtmlTemplete, "");
				}

				// The filled template is written inside a padded div with id mushakPrint.
				using (var mushak66TemplateWindow = this.Div(style: "padding: 30px;width: 0px;", id: "mushakPrint"))
				{
					this.Write(xlsxToHtmlTemplete);
					// The script replaces each table-cell button labelled with either listed Print
					// text with a PrintMushak button. Pressing it copies the inner HTML of every
					// htmlTemplateMushak_6_6 element, separated by page breaks, into a new window,
					// prints it and closes the window.
					this.Write(@"<script type=""text/javascript"">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">"+Strings.PrintMushak+@"</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_6')).forEach((element, index) => { printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
				}
	}
}
