/*
 * Renders a Mushak64 record's production order as a printable HTML form. InnerGet3 gathers the
 * business details, the chosen contractor's name, custom-field value and address, and the
 * production order's reference and date. It writes the bill-of-materials lines into a temporary
 * ClosedXML sheet with a SUM total row. The sheet is saved, optionally rewritten, reopened and
 * read back as formatted strings to build table rows, and then the temp file is deleted. The rows
 * and encoded header values fill an HTML template from disk, which is written inside a div along
 * with a print script.
 */
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Exceptions;
using HttpFramework.Html;
using System.Linq;
using System.Collections.Generic;
using TwoAccountsWebdotNet.Model;
using System.IO;
using System;
using System.Globalization;
using ClosedXML.Excel;
using System.Text.RegularExpressions;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using Microsoft.AspNetCore.Http;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak64s
{
	[ProtoContract]
	sealed class Mushak64View : NakedView<Mushak64>
	{
		internal override string GetTitle()
		{
			// Returns null when no Mushak64 exists for Key, because SingleOrDefault is used with a
			// null-conditional.
			return ApplicationData.Get(FileID).SingleOrDefault<Mushak64>(Key)?.Reference;
		}

		protected override Form GetEditHandler()
		{
			return new Mushak64Form { FileID = FileID, Key = Key };
		}

		protected override void InnerGet3(Mushak64 o, string name)
		{
			// Without a production order nothing can be listed, so the view writes no output at
			// all.
			if (o == null || o.ProductionOrder == null)
			{
				return;
			}
			var businessDetails = ApplicationData.Get(FileID).Single<BusinessDetails>();
			string txtBpName = businessDetails.Name ?? "";
			string txtBpBin = "";
			string txtBpAdd = businessDetails.Address ?? "";

			if (businessDetails.CustomFields != null)
			{
				foreach (var item in businessDetails.CustomFields)
				{
					// Only the custom field with this exact key feeds txtBpBin; if it were matched
					// more than once, the last value would win.
					if (item.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
					{
						txtBpBin = item.Value.ToString();
					}
				}
			}

			//base decimal
			BaseCurrency dataToRow = ApplicationData.Get(FileID).Single<BaseCurrency>();
			string decimals = dataToRow.DecimalPlaces.ToString();
			if (string.IsNullOrWhiteSpace(decimals))
			{
				decimals = "2";
			}

			string txtFaBcName = "";
			string txtFaBin = "";
			string txtFaBcAdd = "";

			// Contractor picks exactly one of the three branches below; any other value leaves the
			// counterparty name, txtFaBin and address empty.
			if (o.Contractor.ToString() == "Customer" && o.Customer != null && o.Customer != null)
			{
				var customerData = ApplicationData.Get(FileID).SingleOrDefault<Customer>(o.Customer);
				txtFaBcName = customerData.Name ?? "";

				if (customerData.CustomFields != null)
				{
					foreach (var item in customerData.CustomFields)
					{
						if (item.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
						{
							txtFaBin = item.Value.ToString();
						}
					}
				}
				txtFaBcAdd = customerData.BillingAddress ?? "";
			}
			if (o.Contractor.ToString() == "Supplier" && o.Supplier != null && o.Supplier != null)
			{
				var supplierData = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier);
				txtFaBcName = supplierData.Name ?? "";

				if (supplierData.CustomFields != null)
				{
					foreach (var item in supplierData.CustomFields)
					{
						if (item.Key.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40")
						{
							txtFaBin = item.Value.ToString();
						}
					}
				}
				txtFaBcAdd = supplierData.Address ?? "";
			}
			if (o.Contractor.ToString() == "Other" && o.Contact != null)
			{
				txtFaBcName = o.Contact ?? "";
				txtFaBin = "";
				txtFaBcAdd = "";
			}

			var db = ApplicationData.Get(FileID);
			var dataToDtInvoice = ApplicationData.Get(FileID).SingleOrDefault<ProductionOrder>(o.ProductionOrder);
			// Yields "REF — date" when the order has a reference, otherwise just the short date,
			// since null + string concatenates as the date alone.
			string txtBcInNumDate = ((!string.IsNullOrWhiteSpace(dataToDtInvoice.Reference) ? $"{dataToDtInvoice.Reference} — " : null) + dataToDtInvoice.Date.ToShortDateString());
			string txtBcInvoiceDate = dataToDtInvoice.Date.ToLocalShortDisplayString();
			string txtBcPrintdate = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");

			Mushak64[] mushak64s = ApplicationData.Get(FileID).OfType<Mushak64>().ToArray();
			var dt = db.Single<DateAndNumberFormat>();
			string groupSeparator = "";
			if (!string.IsNullOrWhiteSpace(dt.NumberFormat))
			{
				// NumberFormat holds a base64 protobuf NumberFormatParts; when it is blank,
				// groupSeparator stays empty and no custom cell format is applied later.
				using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(dt.NumberFormat)))
				{
					DateAndNumberFormat.NumberFormatParts numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(memoryStream);

					NumberFormatInfo nfi = new NumberFormatInfo();
					nfi.NumberDecimalDigits = Convert.ToInt32(dataToRow.DecimalPlaces);
					nfi.NumberDecimalSeparator = ".";
					nfi.NumberGroupSeparator = numberFormatParts.GroupSeparator;
					nfi.NumberGroupSizes = numberFormatParts.GroupSizes;
					// Builds an Excel format mask from a sample number, e.g. separator "," with
					// sizes [3] and 2 decimals gives "123,456,789.00", then "###,###,###.00"
					// (zeros are kept because only 1-9 are replaced).
					groupSeparator = Regex.Replace(123456789.ToString("N", nfi), "[1-9]", "#");
				}
			}

			List<string> stringsTbody = [];

			using var workbook = new XLWorkbook();
			var worksheet = workbook.Worksheets.Add("TwoAccountsWeb");
			// countGrid serves both as the sheet row and as the serial number shown in column 1.
			int countGrid = 1;

			foreach (var itemPo in dataToDtInvoice.BillOfMaterials ?? [])
			{
				var itemPoBom = db.SingleOrDefault<InventoryItem>(itemPo.BillOfMaterials);
				// The finished item is the same for every line; it is looked up again on each
				// iteration.
				var itemPoFIt = db.SingleOrDefault<InventoryItem>(dataToDtInvoice.FinishedInventoryItem);

				worksheet.Cell(countGrid, 1).Value = countGrid.ToString();
				worksheet.Cell(countGrid, 2).Value = itemPoBom?.NameWithCode ?? "";
				worksheet.Cell(countGrid, 3).Value = "";
				worksheet.Cell(countGrid, 4).Value = itemPo.Qty;
				worksheet.Cell(countGrid, 5).Value = "Production : " + itemPoFIt?.NameWithCode;

				countGrid++;
			}

			// The total goes one row below the last material line, e.g. 3 lines fill rows 1-3, so
			// row 4 gets =SUM(D1:D3).
			var totalCur = (worksheet.LastRowUsed()?.RowNumber() ?? 0) + 1;

			worksheet.Cell(totalCur, 4).FormulaA1 = totalCur > 1 ? $"=SUM(D1:D{totalCur - 1})" : "=0";
			string gridCellCurFi = worksheet.Cell(totalCur, 4).GetFormattedString();

			// Only the first dot is replaced, so ".5" becomes "0.5" and "-.5" becomes "-0.5".
			if (gridCellCurFi.StartsWith(".") || gridCellCurFi.StartsWith("-."))
			{
				var regex = new Regex(Regex.Escape("."));
				string newText = regex.Replace(gridCellCurFi, "0.", 1);
				gridCellCurFi = newText;
			}




			Guid randomGuid = Guid.NewGuid();
			string tempFolderPath = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
			if (!Directory.Exists(tempFolderPath))
			{
				Directory.CreateDirectory(tempFolderPath);
			}
			// A random file name keeps concurrent requests from sharing a temp workbook; the file
			// is deleted after its rows are read back.
			string filePath = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", randomGuid.ToString() + ".xlsx");
			var htmlEncoder = HtmlEncoder.Create(UnicodeRanges.All);
			try
			{
			workbook.SaveAs(filePath);

			if (dataToDtInvoice.BillOfMaterials?.Any() == true) // check if ProductionOrder has data
			{
				using var workbook2 = new XLWorkbook(filePath);
				var worksheet2 = workbook2.Worksheet(1);
				var lastRow = worksheet2.LastRowUsed().RowNumber();
				var lastColumn = worksheet2.LastColumnUsed().ColumnNumber();
				// Every numeric cell whose formatted text starts with a dot is replaced by its
				// zero-prefixed text and given the groupSeparator mask.
				for (int i = 1; i <= lastRow; i++)
				{
					for (int j = 1; j <= lastColumn; j++)
					{
						var gridCell = worksheet2.Cell(i, j).GetFormattedString();
						var isNumeric = double.TryParse(gridCell, out var _);
						if (gridCell.StartsWith(".") || gridCell.StartsWith("-."))
						{
							if (isNumeric)
							{
								var regex = new Regex(Regex.Escape("."));
								string newText = regex.Replace(gridCell, "0.", 1);
								worksheet2.Cell(i, j).Value = newText;
								worksheet2.Cell(i, j).Style.NumberFormat.Format = groupSeparator;
							}
						}
					}
				}
				workbook2.SaveAs(filePath);
			}


			using var workbook3 = new XLWorkbook(filePath);
			var worksheet3 = workbook3.Worksheet(1);
			var rows = worksheet3.RowsUsed().Count();
			var columns = worksheet3.LastColumnUsed().ColumnNumber();

			// The last used row is the SUM row, so it is rendered as a bold "Total :" row using
			// gridCellCurFi rather than the cell's own text.
			for (int i = 1; i <= rows; i++)
			{
				if (worksheet3.LastRowUsed().RowNumber() != i)
				{
					// Do something for all rows except the last
					string tBody = $"<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{htmlEncoder.Encode(worksheet3.Cell(i, 1).GetFormattedString())}</td> <td class=\"tg-0pky\">{htmlEncoder.Encode(worksheet3.Cell(i, 2).GetFormattedString())}</td> <td class=\"tg-0pky\">{htmlEncoder.Encode(worksheet3.Cell(i, 3).GetFormattedString())}</td> <td class=\"tg-0pky\" style=\"text-align: end;\">{htmlEncoder.Encode(worksheet3.Cell(i, 4).GetFormattedString())}</td> <td class=\"tg-0pky\" colspan=\"2\">{htmlEncoder.Encode(worksheet3.Cell(i, 5).GetFormattedString())}</td> </tr>";
					stringsTbody.Add(tBody);
				}

				if (worksheet3.LastRowUsed().RowNumber() == i)
				{
					// Do something for the last row
					string totalLast = $"<tr> <td class=\"tg-0pky\" colspan=\"3\" style=\"font-weight:700;font-style:normal;text-align: end;\">Total :</td> <td class=\"tg-0pky\" style=\"font-weight:700;text-align: end;\">{htmlEncoder.Encode(gridCellCurFi)}</td> <td class=\"tg-0pky\" colspan=\"2\"></td> </tr>";
					stringsTbody.Add(totalLast);
				}
			}

			}
			finally
			{
				if (File.Exists(filePath))
				{
					File.Delete(filePath);
				}
			}


			string stringf = "";
			string filePathf = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.4.html");
			if (File.Exists(filePathf))
			{
				string contentf = File.ReadAllText(filePathf);
				// The template's placeholders {0} to {9} take, in order, the business name,
				// txtBpBin, address, counterparty name, txtFaBin, address, reference/date, invoice
				// date, print time and the joined table rows; literal braces in the template must
				// be doubled for string.Format.
				stringf = string.Format(contentf, htmlEncoder.Encode(txtBpName), htmlEncoder.Encode(txtBpBin), htmlEncoder.Encode(txtBpAdd), htmlEncoder.Encode(txtFaBcName), htmlEncoder.Encode(txtFaBin), htmlEncoder.Encode(txtFaBcAdd), htmlEncoder.Encode(txtBcInNumDate), htmlEncoder.Encode(txtBcInvoiceDate), htmlEncoder.Encode(txtBcPrintdate), string.Join("", stringsTbody));

				//remove all script
				var scriptRegex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
				// Script blocks in the filled template are stripped, so the only script on the
				// page is the one appended below.
				stringf = scriptRegex.Replace(stringf, "");
			}

			using (Div div = this.Div(null, null, null, default(bool?), null, null, "mushakPrint", "padding: 30px;width: 0px;", null, default(string[])))
			{
				Write(stringf);
				// Replaces any table button labelled with either Print text by a button calling
				// printDivMushak, which joins every .htmlTemplateMushak_6_4 element with page
				// breaks, writes them into a popup window and prints it.
				Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + TwoAccountsWebdotNet.Globalization.Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_4')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
			}
		}
	}
}
