/*
 * Renders a Mushak67 record that is linked to a credit note as a printable HTML form built from a
 * template file. When that credit note refers to a sales invoice, it gathers business and customer
 * details. It totals the invoice lines and the credit note lines in a ClosedXML worksheet, using
 * per-item percentage formulas and tax-rate formulas. It saves and reloads the workbook through a
 * temporary file to read the totals back as text, and fills the template with them. It then writes
 * the template inside a div, together with a script that swaps the page's print button for one
 * that prints every rendered template block.
 */
using ClosedXML.Excel;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using ZaldaFen.Extensions;
using HttpFramework.Html;
using System.Globalization;


namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak67s
{
    using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;
    using Globalization = TwoAccountsWebdotNet.Globalization;
	/// <summary>
	/// The view is keyed by FileID and Key, which every method here uses to look up its Mushak67
	/// record in ApplicationData.
	/// </summary>
	[ProtoBuf.ProtoContract]
	internal sealed class Mushak67View : NakedView<Model.Mushak67>
	{
		/// <summary>
		/// Returns the record's Reference, or null when no record with this Key exists.
		/// </summary>
		internal override string GetTitle()
		{
			return ApplicationData.Get(this.FileID).SingleOrDefault<Model.Mushak67>(this.Key)?.Reference;
		}
		/// <summary>
		/// Editing opens a Mushak67Form on the same file and record key.
		/// </summary>
		protected override Form GetEditHandler()
		{
			return new Mushak67Form
			{
				FileID = this.FileID,
				Key = this.Key
			};
		}
		/// <summary>
		/// Writes nothing unless the record exists and has a credit note set. It also returns
		/// without output when that credit note has no sales invoice, because all HTML is written
		/// only at the very end.
		/// </summary>
		protected override void InnerGet3(Model.Mushak67 o, string name)
		{
			if (o != null && o.CreditNote.HasValue == true)
			{
				// Business values default to empty strings so the template never receives null;
				// the second value is read from the custom field with the fixed key below.
				var businessDetails = ApplicationData.Get(this.FileID).Single<BusinessDetails>();
				string businessName = businessDetails.Name ?? "";
				string businessBIN = "";
				string businessAddress = businessDetails.Address ?? "";

				if (businessDetails.CustomFields != null)
				{
					foreach (var customField in businessDetails.CustomFields)
					{
						// Keys are compared as strings, and the loop does not stop, so if several
						// entries matched, the last one would win.
						if (customField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
						{
							businessBIN = customField.Value.ToString();
						}
					}
				}

				var baseCurrency = ApplicationData.Get(this.FileID).Single<BaseCurrency>();


				string customerName = "";
				string customerBIN = "";
				string customerAddress = "";
				// Customer fields stay empty when the record has no customer or the customer key
				// is not found.
				if (ApplicationData.Get(this.FileID).SingleOrDefault<Customer>(o.Customer) != null && o.Customer.HasValue == true)
				{
					var customer = ApplicationData.Get(this.FileID).SingleOrDefault<Customer>(o.Customer);
					customerName = customer.Name ?? "";

					if (customer.CustomFields != null)
					{
						foreach (var customField in customer.CustomFields)
						{
							if (customField.Key.ToString() == "5730592d-e968-45c8-91d8-ff2b31738fc2")
							{
								customerBIN = customField.Value.ToString();
							}
						}
					}
					customerAddress = customer.BillingAddress ?? "";
				}

				// The extra row is either a visible row holding the HTML-encoded field value or,
				// when the field is absent or blank, the same row hidden with display:none, so the
				// template's slot always gets exactly one row.
				string vehicleName = "";
				if (o.CustomFields != null)
				{
					foreach (var field in o.CustomFields)
					{
						if (field.Key.ToString() == "75d29fa8-2dce-4450-a450-0273c6e946fc" && !string.IsNullOrWhiteSpace(field.Value.ToString()))
						{
							vehicleName = string.Format("<tr> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\">{0}</td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> </tr>", System.Net.WebUtility.HtmlEncode(field.Value.ToString()));

						}
					}
				}

				if (string.IsNullOrWhiteSpace(vehicleName))
				{
					vehicleName = "<tr style=\"display: none;\"> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\" colspan=\"2\"><span style=\"font-weight:700;font-style:normal\">যানবহনের প্রকৃতি ও নম্বর:</span></td> <td class=\"tg-zv4m\" colspan=\"4\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td> <td class=\"tg-zv4m\"></td>  </tr>";
				}


				var creditNote = ApplicationData.Get(this.FileID).SingleOrDefault<CreditNote>(o.CreditNote);
				// Returning here ends the method before any HTML is written.
				if (creditNote.SalesInvoice == null)
				{
					return;
				}

				var salesInvoice = ApplicationData.Get(this.FileID).SingleOrDefault<SalesInvoice>(creditNote.SalesInvoice);

				// A blank reference yields null, and null plus a string concatenates as the empty
				// string, so the text is either "REF — date" or just the date; the invoice
				// reference below is built the same way.
				string challanNumber = (string.IsNullOrWhiteSpace(creditNote.Reference) ? null : (creditNote.Reference + " — ")) + creditNote.IssueDate.ToShortDateString();
				string issueDate = creditNote.IssueDate.ToLocalShortDisplayString();
				string downloadTime = System.DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");
				string salesInvoiceReference = (string.IsNullOrWhiteSpace(salesInvoice.Reference) ? null : (salesInvoice.Reference + " — ")) + salesInvoice.IssueDate.ToShortDateString();
				string description = creditNote.GetDescriptionOrNull();

				List<string> allContent = new List<string>();

				var db = ApplicationData.Get(this.FileID);
				var dateAndNumberFormat = db.Single<DateAndNumberFormat>();
				// newFormat stays an empty string when no number format is stored.
				string newFormat = "";
				if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
				{
					using (var ms = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
					{
						// The sample number 123456789 is formatted with the stored group separator
						// and sizes and the base currency's decimal places, then every digit 1–9
						// becomes #. With separator "," sizes {3} and 2 decimals, "123,456,789.00"
						// becomes "###,###,###.00", an Excel format whose zeros force the decimal
						// places.
						var numberFormatParts = ProtoBuf.Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(ms);
						NumberFormatInfo numberFormat = new NumberFormatInfo();
						numberFormat.NumberDecimalDigits = System.Convert.ToInt32(baseCurrency.DecimalPlaces);
						numberFormat.NumberDecimalSeparator = ".";
						numberFormat.NumberGroupSeparator = numberFormatParts.GroupSeparator;
						numberFormat.NumberGroupSizes = numberFormatParts.GroupSizes;
						newFormat = System.Text.RegularExpressions.Regex.Replace(123456789.ToString("N", numberFormat), "[1-9]", "#");
					}
				}

				using XLWorkbook workbook = new XLWorkbook();
				// Columns A–D hold the sales invoice lines and E–H the credit note lines; both
				// start at row 1, so invoice line n and credit note line n share row n.
				IXLWorksheet worksheet = workbook.Worksheets.Add("LanlaToWeb");

				if (creditNote.SalesInvoice.HasValue == true)
				{
					var salesInvoiceRef = ApplicationData.Get(this.FileID).SingleOrDefault<SalesInvoice>(creditNote.SalesInvoice);
					GeneralLedgerTransaction[] salesGeneralLedger = salesInvoiceRef.GetGeneralLedgerTransactions(db);
					// Transactions without a TransactionLine are dropped, and the rest are grouped
					// by line, giving one worksheet row per invoice line.
					var salesGeneralLedgerData = salesGeneralLedger.Where(x => x.TransactionLine != null).ToArray();
					var salesRowCounter = 1;
					foreach (var salesGroup in salesGeneralLedgerData.GroupBy(x => x.TransactionLine))
					{
						var item = db.SingleOrDefault<InventoryItem>(salesGroup.Key.GetItem());
						var items = db.SingleOrDefault<NonInventoryItem>(salesGroup.Key.GetItem());
						var kits = db.SingleOrDefault<InventoryKit>(salesGroup.Key.GetItem());
						// Sums the non-tax transactions plus tax transactions with no
						// TaxComponent, then flips the sign, so invoice lines show the opposite
						// sign to their ledger amounts; column B takes the line quantity.
						worksheet.Cell(salesRowCounter, 1).Value = salesGroup.Where(x => x.IsTaxTransaction == false || (x.IsTaxTransaction == true && string.IsNullOrWhiteSpace(x.TaxComponent) == true)).Sum(x => x.TransactionAmount) * -1;
						worksheet.Cell(salesRowCounter, 2).Value = salesGroup.Key.GetQty(salesInvoiceRef);

						// Inventory item, non-inventory item and kit are checked in that order,
						// each under its own custom-field key, so a later match overwrites an
						// earlier one; text that does not parse as a double becomes "0".
						string mushakCustomField = "";
						if (item?.CustomFields != null && item.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")))
						{
							mushakCustomField = item.CustomFields[(new System.Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))];
						}
						if (items?.CustomFields != null && items.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")))
						{
							mushakCustomField = items.CustomFields[(new System.Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))];
						}
						if (kits?.CustomFields != null && kits.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")))
						{
							mushakCustomField = kits.CustomFields[(new System.Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))];
						}

						string finalCustomField = "";
						double doubleValue;
						if (!double.TryParse(mushakCustomField, out doubleValue))
						{
							mushakCustomField = "0";
						}

						finalCustomField = mushakCustomField;
						string taxRate = "0";
						// If several transactions in the group carry a tax code, the last one's
						// rate is used.
						foreach (var salesTransaction in salesGroup)
						{
							if (salesTransaction.TaxCode != null)
							{
								TaxCode taxCode = ApplicationData.Get(this.FileID).SingleOrDefault<TaxCode>(salesTransaction.TaxCode.Key);
								taxRate = taxCode.GetTaxRateMushak().ToString();
							}
						}

						// Example: with A1 = 1000, a field value of 5 and a tax rate of 15, C1 =
						// 1000*5% = 50 and D1 = (1000+50)*15% = 157.5.
						worksheet.Cell(salesRowCounter, 3).FormulaA1 = string.Format("=(A{0}*{1}%)", salesRowCounter, finalCustomField);
						// With no tax code on the line, the rate stays "0" and no VAT is charged.
						worksheet.Cell(salesRowCounter, 4).FormulaA1 = string.Format("=(A{0}+C{1})*{2}%", salesRowCounter, salesRowCounter, taxRate);
						salesRowCounter++;
					}
				}

				GeneralLedgerTransaction[] generalLedger = creditNote.GetGeneralLedgerTransactions(db);
				var creditGeneralLedgerData = generalLedger.Where(x => x.TransactionLine != null).ToArray();
				var rowCounter = 1;
				// Mirrors the invoice loop in columns E–H, except the amounts are not negated and
				// the quantity comes from the credit note.
				foreach (var creditGroup in creditGeneralLedgerData.GroupBy(x => x.TransactionLine))
				{
					var item = db.SingleOrDefault<InventoryItem>(creditGroup.Key.GetItem());
					var items = db.SingleOrDefault<NonInventoryItem>(creditGroup.Key.GetItem());
					var kits = db.SingleOrDefault<InventoryKit>(creditGroup.Key.GetItem());

					worksheet.Cell(rowCounter, 5).Value = creditGroup.Where(x => x.IsTaxTransaction == false || (x.IsTaxTransaction == true && string.IsNullOrWhiteSpace(x.TaxComponent) == true)).Sum(x => x.TransactionAmount);
					worksheet.Cell(rowCounter, 6).Value = creditGroup.Key.GetQty(creditNote);
					string mushakCustomField = "";
					if (item?.CustomFields != null && item.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")))
					{
						mushakCustomField = item.CustomFields[(new System.Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))];
					}
					if (items?.CustomFields != null && items.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")))
					{
						mushakCustomField = items.CustomFields[(new System.Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))];
					}
					if (kits?.CustomFields != null && kits.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a")))
					{
						mushakCustomField = kits.CustomFields[(new System.Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))];
					}

					string finalCustomField = "";
					double doubleValue;
					if (!double.TryParse(mushakCustomField, out doubleValue))
					{
						mushakCustomField = "0";
					}

					finalCustomField = mushakCustomField;
					string taxRate = "0";
					foreach (var creditTransaction in creditGroup)
					{
						if (creditTransaction.TaxCode != null)
						{
							TaxCode taxCode = ApplicationData.Get(this.FileID).SingleOrDefault<TaxCode>(creditTransaction.TaxCode.Key);
							taxRate = taxCode.GetTaxRateMushak().ToString();
						}
					}

					worksheet.Cell(rowCounter, 7).FormulaA1 = string.Format("=(E{0}*{1}%)", rowCounter, finalCustomField);
					worksheet.Cell(rowCounter, 8).FormulaA1 = string.Format("=(E{0}+G{1})*{2}%", rowCounter, rowCounter, taxRate);
					rowCounter++;
				}

				// The totals go one row below the last used row, which is set by the longer of the
				// two line lists; with 3 invoice lines and 2 credit note lines they sit on row 4
				// and sum rows 1–3.
				int lastRow = worksheet.LastRowUsed().RowNumber() + 1;

				worksheet.Cell(lastRow, 1).FormulaA1 = string.Format("=SUM(A1:A{0})", lastRow - 1);
				// The quantity totals in columns B and F get no number format.
				worksheet.Cell(lastRow, 1).Style.NumberFormat.Format = newFormat;
				worksheet.Cell(lastRow, 2).FormulaA1 = string.Format("=SUM(B1:B{0})", lastRow - 1);
				worksheet.Cell(lastRow, 3).FormulaA1 = string.Format("=SUM(C1:C{0})", lastRow - 1);
				worksheet.Cell(lastRow, 3).Style.NumberFormat.Format = newFormat;
				worksheet.Cell(lastRow, 4).FormulaA1 = string.Format("=SUM(D1:D{0})", lastRow - 1);
				worksheet.Cell(lastRow, 4).Style.NumberFormat.Format = newFormat;
				worksheet.Cell(lastRow, 5).FormulaA1 = string.Format("=SUM(E1:E{0})", lastRow - 1);
				worksheet.Cell(lastRow, 5).Style.NumberFormat.Format = newFormat;
				worksheet.Cell(lastRow, 6).FormulaA1 = string.Format("=SUM(F1:F{0})", lastRow - 1);
				worksheet.Cell(lastRow, 7).FormulaA1 = string.Format("=SUM(G1:G{0})", lastRow - 1);
				worksheet.Cell(lastRow, 7).Style.NumberFormat.Format = newFormat;
				worksheet.Cell(lastRow, 8).FormulaA1 = string.Format("=SUM(H1:H{0})", lastRow - 1);
				worksheet.Cell(lastRow, 8).Style.NumberFormat.Format = newFormat;

				// Each render uses a fresh GUID file name under a fixed subfolder of the temp
				// path, so separate renders never write to the same file.
				Guid guid = Guid.NewGuid();
				var tempPathFolder = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");
				if (!Directory.Exists(tempPathFolder))
				{
					Directory.CreateDirectory(tempPathFolder);
				}

				var path = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", guid.ToString() + ".xlsx");
				try
				{
				// The workbook is saved and read back from disk, and all later steps read cell
				// text only from the reloaded copies.
				workbook.SaveAs(path);

				using var workbook2 = new XLWorkbook(path);
				var worksheet2 = workbook2.Worksheet(1);

				var lastRow2 = worksheet2.LastRowUsed().RowNumber();
				var lastCol = worksheet2.LastColumnUsed().ColumnNumber();

				// Formatted values that begin with a bare decimal point get a leading zero: ".5"
				// becomes "0.5" and "-.5" becomes "-0.5", since only the first "." is replaced
				// with "0.". The quantity columns B and F are left alone. The corrected text is
				// stored as the cell value, and the number format is applied again.
				for (int row = 1; row <= lastRow2; row++)
				{
					for (int col = 1; col <= lastCol; col++)
					{
						string cellValue = worksheet2.Cell(row, col).GetFormattedString();
						double doubleValue;
						if (cellValue.StartsWith(".") || cellValue.StartsWith("-."))
						{
							if (double.TryParse(cellValue, out doubleValue))
							{

								if (col == 2 || col == 6)
								{
									continue;
								}

								System.Text.RegularExpressions.Regex reg = new System.Text.RegularExpressions.Regex(System.Text.RegularExpressions.Regex.Escape("."));
								string newValue = reg.Replace(cellValue, "0.", 1);

								worksheet2.Cell(row, col).Value = newValue;
								worksheet2.Cell(row, col).Style.NumberFormat.Format = newFormat;

							}

						}

					}
				}



				// The corrected workbook is saved over the same file and loaded once more to read
				// the totals row.
				workbook2.SaveAs(path);

				using var XLbook = new XLWorkbook(path);
				var worksheet3 = XLbook.Worksheet(1);
				var LastRow = worksheet3.LastRowUsed().RowNumber();

				// Builds the single table row: serial "1", invoice reference, description, then
				// the totals in the order A, B, D, C for the invoice and E, F, H, G for the credit
				// note. In each group, the tax-rate result therefore comes before the custom-field
				// percentage.
				string content = string.Format("<tr> <td class=\"tg-0pky\" style=\"text-align: center;\">{0}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{1}</td> <td class=\"tg-0pky\" style=\"text-align: left;\">{2}</td> <td class=\"tg-0pky\">{3}</td> <td class=\"tg-0pky\">{4}</td> <td class=\"tg-0pky\">{5}</td> <td class=\"tg-0pky\">{6}</td> <td class=\"tg-0pky\">{7}</td> <td class=\"tg-0pky\">{8}</td> <td class=\"tg-0pky\">{9}</td> <td class=\"tg-0pky\">{10}</td> </tr>",
					"1",
					System.Net.WebUtility.HtmlEncode(salesInvoiceReference),
					System.Net.WebUtility.HtmlEncode(description),
					worksheet3.Cell(LastRow, 1).GetFormattedString(),
					worksheet3.Cell(LastRow, 2).GetFormattedString(),
					worksheet3.Cell(LastRow, 4).GetFormattedString(),
					worksheet3.Cell(LastRow, 3).GetFormattedString(),
					worksheet3.Cell(LastRow, 5).GetFormattedString(),
					worksheet3.Cell(LastRow, 6).GetFormattedString(),
					worksheet3.Cell(LastRow, 8).GetFormattedString(),
					worksheet3.Cell(LastRow, 7).GetFormattedString()
				);

				allContent.Add(content);
				}
				finally
				{
				// The using declarations end with the try block, so both reloaded workbooks are
				// disposed before this deletes the temporary file, even when an earlier step
				// throws.
				if (File.Exists(path))
				{
					File.Delete(path);
				}
				}


				string template = "";
				// The English template is the default; the Bengali one is chosen only when the
				// current language is "bn".
				string htmlReceiptTemplate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.7_en.html");
				if (Globalization.Languages.GetLanguage() == "bn")
				{
					htmlReceiptTemplate = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.7_bn.html");
				}
				// If the template file is missing, template stays empty and only the div and the
				// script are written.
				if (File.Exists(htmlReceiptTemplate))
				{
					var htmlTemplate = System.IO.File.ReadAllText(htmlReceiptTemplate);
					// string.Format fills {0}–{10}, so the template must escape any literal
					// braces, such as CSS rules, as {{ and }}, or a FormatException is thrown. The
					// extra row and the download time are inserted without encoding.
					template = string.Format(htmlTemplate,
						System.Net.WebUtility.HtmlEncode(businessName),
						System.Net.WebUtility.HtmlEncode(businessBIN),
						System.Net.WebUtility.HtmlEncode(businessAddress),
						System.Net.WebUtility.HtmlEncode(customerName),
						System.Net.WebUtility.HtmlEncode(customerBIN),
						System.Net.WebUtility.HtmlEncode(customerAddress),
						vehicleName,
						System.Net.WebUtility.HtmlEncode(challanNumber),
						System.Net.WebUtility.HtmlEncode(issueDate),
						downloadTime,
						string.Join("", allContent));

					// Any script blocks in the filled template are removed, so the only script
					// this view adds is the one written below.
					System.Text.RegularExpressions.Regex regScript = new System.Text.RegularExpressions.Regex("<script[^>]*>[\\s\\S]*?</script>");
					template = regScript.Replace(template, "");
				}

				using (Div(null, null, null, null, null, null, "mushakPrint", "padding: 30px;width: 0px;", null))

				{
					this.Write(template);
					// The script replaces each button inside a table cell whose text is the print
					// label in either language with one calling printDivMushak. That function
					// joins the inner HTML of every .htmlTemplateMushak_6_7 element with page
					// breaks and prints it in a new window.
					this.Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Globalization.Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_7')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
				}


			}
		}
	}
}
