/*
 * Lists the Mushak66 records of the current FileID in a settings table, with edit and view
 * handlers for each row. The view renders a printable form for one record. It gathers business,
 * supplier and purchase-invoice data, then groups the invoice's ledger transactions by line. It
 * writes per-line formulas and a totals row into an in-memory Excel workbook, saves it to a temp
 * file and reads the totals back as formatted text. Those values fill a language-specific HTML
 * template, which is written out with a script that swaps the page's Print button for a
 * form-printing one.
 */
using HttpFramework.Html;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ProtoBuf;
using TwoAccountsWebdotNet.Query.GeneralLedger;
using Microsoft.AspNetCore.Http;
using ClosedXML.Excel;
using ZaldaFen.Attributes;
using ZaldaFen.Extensions;
using ZaldaFen.HttpHandlers.Businesses.Business.Reports;
using Microsoft.AspNetCore.Http.Extensions;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Collections;
using FastMember;
using System.Data;
using System.Net.Security;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak66s
{
    using BusinessDetails = TwoAccountsWebdotNet.Model.BusinessDetails;
    [ProtoContract]
    [SettingsItemScreenshot("fa-scroll-old", nameof(Mushak66s))]
    sealed class Mushak66Form : NakedVueForm<Mushak66>
    {
        /// <summary>
        /// Adds nothing of its own and passes the request to NakedVueForm's handling.
        /// </summary>
        public override Task ProcessRequest()
        {
            return base.ProcessRequest();
        }
    }

    [ProtoContract]
    [NamespaceEntry]
    sealed class Mushak66s : Table
    {
        internal override string GetTitle() => Strings.Mushak66s;

        /// <summary>
        /// The tabs argument is ignored, so emptiness depends only on whether any Mushak66 record
        /// exists.
        /// </summary>
        internal override bool IsEmpty(TabsExtensions.Item[] tabs) => !ApplicationData.Get(FileID).OfType<Mushak66>().Any();

        protected override TitleButton[] GetPrimaryButtons() => new TitleButton[]
        {
                new TitleButton()
                {
                    // The form gets only the FileID and no Key, unlike the row Edit forms.
                    Name = Strings.NewMushak66,
                    HttpHandler = new Mushak66Form()
                    {
                        FileID = FileID
                    }
                }
        };

        /// <summary>
        /// The column order must match the cell order in GetRows, because each cell fills the
        /// column in the same position.
        /// </summary>
        protected override Column[] GetColumns() => new Column[]
        {
                new Column("date")
                {
                    Name = Strings.Date
                },
                 new Column("reference")
                {
                    Name = Strings.Reference
                },
                new Column("description")
                {
                    Name = Strings.Description
                },
                new Column("supplier")
                {
                    Name = Strings.Supplier
                },
                  new Column("Purchase Invoice")
                {
                    Name = Strings.PurchaseInvoice
                }
        };

        protected override IEnumerable<Row> GetRows()
        {
            // The records are read once into an array, so each row index i maps to the same record
            // for its Edit form, View and cells.
            var os = ApplicationData.Get(FileID).OfType<Mushak66>().OrderBy(x => x.Reference).ToArray();
            var rows = new Row[os.Length];
            for (var i = 0; i < rows.Length; i++)
            {
                rows[i] = new Row();
                rows[i].Edit = new Mushak66Form()
                {
                    FileID = FileID,
                    Key = os[i].Key
                };
                rows[i].View = new Mushak66View()
                {
                    FileID = FileID,
                    Key = os[i].Key
                };
                // The supplier is shown by Name and the purchase invoice by GetName(), and ?.
                // leaves a cell null when its lookup gives null.
                rows[i].Cells = new Cell[]
                    {
                        new Cell
                        {
                            Value = os[i].Date
                        },

                        new Cell
                        {
                            Value = os[i].Reference
                        },

                        new Cell
                        {
                            Value = os[i].Description
                        },
                        new Cell
                        {
                            Value = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(os[i].Supplier)?.Name
                        },
                        new Cell
                        {
                            Value = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(os[i].PurchaseInvoice)?.GetName()
                        },
                    };
            }
            return rows;
        }
    }



    [ProtoContract]
    sealed class Mushak66View : NakedView<Mushak66>
    {
        
/// <summary>
/// The title is the record's Reference, or null if no Mushak66 with this Key is found.
/// </summary>
internal override string GetTitle() => ApplicationData.Get(FileID).SingleOrDefault<Mushak66>(Key)?.Reference;
        /// <summary>
        /// Editing from the view reopens the same record, because the form is given the same FileID
        /// and Key.
        /// </summary>
        protected override Form GetEditHandler()
        {
            return new Mushak66Form()
            {
                FileID = FileID,
                Key = Key
            };
        }
        
/// <summary>
/// Builds the HTML for record o in stages: header values first, then line totals worked out in a
/// spreadsheet, then the template fill, then output.
/// </summary>
protected override void InnerGet3(Mushak66 o, string name)
{


	
	// Without a record, a supplier or a purchase invoice there is nothing to print, so the method
	// writes nothing at all.
	if (o == null || o.Supplier == null || o.PurchaseInvoice == null) return;
	// Single expects exactly one BusinessDetails in this file.
	BusinessDetails business = ApplicationData.Get(FileID).Single<BusinessDetails>();
	string _businessName = (business.Name ?? "");
	string _businessBIN = "";
	string _businessAddress = (business.Address ?? "");
	// Looks for one fixed custom-field key. If several entries match, the last one wins, and if
	// none match, _businessBIN stays "".
	if (business.CustomFields != null) {
		foreach (var businessField in business.CustomFields) {
			if (businessField.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d") _businessBIN = businessField.Value.ToString();
		}
	}
	BaseCurrency _baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();
	string _baseCurrencyDecimalPlaces = _baseCurrency.DecimalPlaces.ToString();
	// The decimal-places text falls back to "2" when it is blank.
	if (string.IsNullOrWhiteSpace(_baseCurrencyDecimalPlaces)) _baseCurrencyDecimalPlaces = "2";
	string _inventoryItemSupplierName = "";
	string _inventoryItemSupplierBIN = "";
	string _inventoryItemSupplierAddress = "";
	if (o.Supplier != null && o.Supplier != null) {
		// The supplier's name, its value under a fixed custom-field key, and its address feed the
		// header and the detail row.
		Supplier inventoryItemSupplier = ApplicationData.Get(FileID).SingleOrDefault<Supplier>(o.Supplier.Value);
		_inventoryItemSupplierName = (inventoryItemSupplier.Name ?? "");
		if (inventoryItemSupplier.CustomFields != null) {
			foreach (var supplierField in inventoryItemSupplier.CustomFields) {
				if (supplierField.Key.ToString() == "8a8d00c5-30a9-43d8-bbce-87c1ac31aa40") _inventoryItemSupplierBIN = supplierField.Value.ToString();
			}
		}
		_inventoryItemSupplierAddress = (inventoryItemSupplier.Address ?? "");
	}
	string _mushak66Reference = o.Reference;
	string _mushak66Date = o.Date.ToLocalShortDisplayString();
	string _mushak66PrintDate = DateTime.Now.ToString("ddd dd MMM yyy hh:mm:ss tt");
	string _mushak66Mushak63ReceivedNumber = "";
	string _mushak66Mushak63ReceivedNumberIssueDate = "";
	// The received number and its issue date are filled only when Mushak63Received is set, and
	// otherwise both stay "". A blank number becomes null.
	if (o.Mushak63Received) {
		_mushak66Mushak63ReceivedNumber = !string.IsNullOrWhiteSpace(o.Mushak63ReceivedNumber) ? o.Mushak63ReceivedNumber : null;
		_mushak66Mushak63ReceivedNumberIssueDate = o.Mushak63ReceivedIssueDate.ToLocalShortDisplayString();
	}
	var db = ApplicationData.Get(FileID);
	var purchaseInvoice = ApplicationData.Get(FileID).SingleOrDefault<PurchaseInvoice>(o.PurchaseInvoice);
	// Only ledger transactions tied to a TransactionLine are kept, because they are grouped by
	// line below. If none remain, nothing is written.
	GeneralLedgerTransaction[] generalLedger = purchaseInvoice.GetGeneralLedgerTransactions(db);
	GeneralLedgerTransaction[] generalLedgerTransactions = generalLedger.Where(x => x.TransactionLine != null).ToArray();
	if (generalLedgerTransactions == null || !generalLedgerTransactions.Any()) return;
	var aList = new List<string>();
	var mushak66s = ApplicationData.Get(FileID).OfType<Mushak66>().ToArray();
	var dateAndNumberFormat = db.Single<DateAndNumberFormat>();
	var numberFormat = "";
	// Builds an Excel number format from the stored group separator and sizes. It formats
	// 123456789 with "N", using the base-currency decimals and "." as the decimal point, then
	// turns each digit 1-9 into '#'. Example: separator ",", sizes {3} and 2 decimals give
	// "123,456,789.00", which becomes "###,###,###.00". With no stored format, numberFormat stays
	// "".
	if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat)) {
		using (var stream = new MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat))) {
			var numberFormatParts = Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(stream);
			NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
			numberFormatInfo.NumberDecimalDigits = Convert.ToInt32(_baseCurrency.DecimalPlaces);
			numberFormatInfo.NumberDecimalSeparator = ".";
			numberFormatInfo.NumberGroupSeparator = numberFormatParts.GroupSeparator;
			numberFormatInfo.NumberGroupSizes = numberFormatParts.GroupSizes;
			numberFormat = Regex.Replace(123456789.ToString("N", numberFormatInfo), "[1-9]", "#");
		}
	}
	// The workbook serves only as a calculator: formulas compute the amounts, which are read back
	// below as formatted text.
	using var workbook = new XLWorkbook();
	var worksheet = workbook.Worksheets.Add("TwoAccountsWeb");
	int lineRow = 1;
	decimal? subtotalAmountSum = null;
	decimal? taxAmountSum = null;
	// Each invoice line becomes one worksheet row, with row number equal to lineRow, starting at 1.
	foreach (var g in generalLedgerTransactions.GroupBy(x => x.TransactionLine)) {
		// The line's item key is looked up as each of the three item kinds, and whichever lookups
		// return an item supply the rate field below.
		var inventoryItem = db.SingleOrDefault<InventoryItem>(g.Key.GetItem());
		var nonInventoryItem = db.SingleOrDefault<NonInventoryItem>(g.Key.GetItem());
		var inventoryKit = db.SingleOrDefault<InventoryKit>(g.Key.GetItem());

		worksheet.Cell(lineRow, 1).Value = lineRow.ToString();
		worksheet.Cell(lineRow, 2).Value = _inventoryItemSupplierName;
		worksheet.Cell(lineRow, 3).Value = _inventoryItemSupplierBIN;
		worksheet.Cell(lineRow, 4).Value = _mushak66Mushak63ReceivedNumber;
		worksheet.Cell(lineRow, 5).Value = _mushak66Mushak63ReceivedNumberIssueDate;
		// The subtotal for this line adds its non-tax entries and any tax entries that have no
		// TaxComponent.
		subtotalAmountSum = g.Where(x => x.IsTaxTransaction == false || (x.IsTaxTransaction == true && string.IsNullOrWhiteSpace(x.TaxComponent))).Sum(x => x.TransactionAmount);
		taxAmountSum = g.Where(x => x.IsTaxTransaction == true && !string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount);
		string aITCRAte = "";
		// The rate comes from a kind-specific custom field. A kit's field overrides a
		// non-inventory item's, which overrides an inventory item's. Text that double.TryParse
		// rejects becomes "0", so "5" stays "5" while "abc" becomes "0".
		if (inventoryItem?.CustomFields != null && inventoryItem.CustomFields.ContainsKey(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))) {
			aITCRAte = inventoryItem.CustomFields[(new Guid("86bb8708-45e4-4ae0-bc8e-e9fd216d73ca"))];
		}
		if (nonInventoryItem?.CustomFields != null && nonInventoryItem.CustomFields.ContainsKey(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))) {
			aITCRAte = nonInventoryItem.CustomFields[(new Guid("6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc"))];
		}
		if (inventoryKit?.CustomFields != null && inventoryKit.CustomFields.ContainsKey(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))) {
			aITCRAte = inventoryKit.CustomFields[(new Guid("0afe0cc4-d636-46f9-a75a-d9476cd7af2a"))];
		}
		double result;
		string aITCRateToUse = "";
		if (!double.TryParse(aITCRAte, out result)) {
			aITCRAte = "0";
		}
		aITCRateToUse = aITCRAte;
		string mushakRate = "0";
		foreach (var gg in g) {
			if (gg.TaxCode != null) {
				var taxCode = ApplicationData.Get(FileID).SingleOrDefault<TaxCode>(gg.TaxCode.Key);
				// If several entries on the line carry a tax code, the last one sets the rate. If
				// none do, mushakRate stays "0" and the line bears no VAT.
				mushakRate = taxCode.GetTaxRateMushak().ToString();
			}
		}
		// Column F is the subtotal raised by the rate percentage. The subtotal is written with
		// InvariantCulture so the formula always uses "." as the decimal point. Example: subtotal
		// 1000 with rate 5 gives =1000+(1000*5%), which is 1050.
		worksheet.Cell(lineRow, 6).FormulaA1 = $"={subtotalAmountSum?.ToString(CultureInfo.InvariantCulture)}+({subtotalAmountSum?.ToString(CultureInfo.InvariantCulture)}*{aITCRateToUse}%)";
			worksheet.Cell(lineRow, 6).Style.NumberFormat.Format = numberFormat;
		// Columns G and H both take mushakRate percent of this row's F. Example: F = 1050 with
		// rate 15 gives 157.5.
		worksheet.Cell(lineRow, 7).FormulaA1 = $"=F{lineRow}*{mushakRate}%";
			worksheet.Cell(lineRow, 7).Style.NumberFormat.Format = numberFormat;
		worksheet.Cell(lineRow, 8).FormulaA1 = $"=F{lineRow}*{mushakRate}%";
			worksheet.Cell(lineRow, 8).Style.NumberFormat.Format = numberFormat;
		lineRow++;
	}

	// The totals row sits just below the last line row. With three lines it is row 4, holding
	// =SUM(F1:F3) and likewise for G and H.
	var lastRowNo = worksheet.LastRowUsed().RowNumber() + 1;
	worksheet.Cell(lastRowNo, 6).FormulaA1 = $"=SUM(F1:F{lastRowNo - 1})";
		worksheet.Cell(lastRowNo, 6).Style.NumberFormat.Format = numberFormat;
	worksheet.Cell(lastRowNo, 7).FormulaA1 = $"=SUM(G1:G{lastRowNo - 1})";
		worksheet.Cell(lastRowNo, 7).Style.NumberFormat.Format = numberFormat;
	worksheet.Cell(lastRowNo, 8).FormulaA1 = $"=SUM(H1:H{lastRowNo - 1})";
		worksheet.Cell(lastRowNo, 8).Style.NumberFormat.Format = numberFormat;
	// The workbook is saved under a new GUID name in a TwoAccountsWebdotNet folder inside the temp
	// directory, and the folder is created first if it is missing.
	Guid guid = Guid.NewGuid();
	string path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TwoAccountsWebdotNet");
	if (!System.IO.Directory.Exists(path)) {
		System.IO.Directory.CreateDirectory(path);
	}
	string strFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "TwoAccountsWebdotNet", (guid.ToString() + ".xlsx"));
	workbook.SaveAs(strFilePath);
	try {
	// The saved file is reopened, and its last used row is the totals row whose amounts are read
	// next.
	using var workbook2 = new XLWorkbook(strFilePath);
	var worksheet2 = workbook2.Worksheet(1);
	var rowCount = worksheet2.RowsUsed().Count();
	var columnCount = worksheet2.LastColumnUsed().ColumnNumber();
	var lastRow = worksheet2.LastRowUsed().RowNumber();
	var aITCAmount = worksheet.Cell(lastRow, 6).GetFormattedString();
	var mushakRateAmount = worksheet.Cell(lastRow, 7).GetFormattedString();
	var lastRowAmount = worksheet.Cell(lastRow, 8).GetFormattedString();
	var aITCAmount2 = worksheet.Cell(lastRow, 6).GetFormattedString();
	var mushakRateAmount2 = worksheet.Cell(lastRow, 7).GetFormattedString();
	var lastRowAmount2 = worksheet.Cell(lastRow, 8).GetFormattedString();
	// A format made only of '#' before the point leaves no digit for values below 1. Only the
	// first "." is replaced, so ".5" becomes "0.5" and "-.5" becomes "-0.5".
	if (aITCAmount.StartsWith(".") || aITCAmount.StartsWith("-.")) {
		Regex rgx = new Regex(Regex.Escape("."));
		var newText = rgx.Replace(aITCAmount, "0.", 1);
		aITCAmount = newText;
	}
	if (mushakRateAmount.StartsWith(".") || mushakRateAmount.StartsWith("-.")) {
		Regex rgx = new Regex(Regex.Escape("."));
		var newText = rgx.Replace(mushakRateAmount, "0.", 1);
		mushakRateAmount = newText;
	}
	if (lastRowAmount.StartsWith(".") || lastRowAmount.StartsWith("-.")) {
		Regex rgx = new Regex(Regex.Escape("."));
		var newText = rgx.Replace(lastRowAmount, "0.", 1);
		lastRowAmount = newText;
	}
	aITCAmount2 = aITCAmount;
	mushakRateAmount2 = mushakRateAmount;
	lastRowAmount2 = lastRowAmount;
	// Builds one detail row, numbered "1", whose amount cells take the totals just read. Every
	// value is HTML-encoded before insertion.
	string m2 = String.Format(@"<tr> <td class=""tg-0pky"" style=""text-align: center;"">{0}</td> <td class=""tg-0pky"">{1}</td> <td class=""tg-0pky"">{2}</td> <td class=""tg-0pky"" style=""text-align: end;"">{3}</td> <td class=""tg-0pky"" style=""text-align: end;"">{4}</td> <td class=""tg-0pky"" style=""text-align: end;"">{5}</td> <td class=""tg-0pky"" style=""text-align: end;"">{6}</td> <td class=""tg-0pky"" style=""text-align: end;"">{7}</td> </tr>", "1", System.Net.WebUtility.HtmlEncode(_inventoryItemSupplierName), System.Net.WebUtility.HtmlEncode(_inventoryItemSupplierBIN), System.Net.WebUtility.HtmlEncode(_mushak66Mushak63ReceivedNumber), System.Net.WebUtility.HtmlEncode(_mushak66Mushak63ReceivedNumberIssueDate), System.Net.WebUtility.HtmlEncode(aITCAmount), System.Net.WebUtility.HtmlEncode(mushakRateAmount), System.Net.WebUtility.HtmlEncode(mushakRateAmount));
			aList.Add(m2);
	// The "Total :" label spans the five text columns, so the three totals line up under the
	// amount columns.
	m2 = String.Format(@"<tr> <td class=""tg-0pky"" colspan=""5"" style=""font-weight:700;font-style:normal;text-align: end;"">Total :</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{0}</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{1}</td> <td class=""tg-0pky"" style=""font-weight:700;text-align: end;"">{2}</td></td> </tr>", System.Net.WebUtility.HtmlEncode(aITCAmount2), System.Net.WebUtility.HtmlEncode(mushakRateAmount2), System.Net.WebUtility.HtmlEncode(lastRowAmount2));
			aList.Add(m2);
	} finally {
	// The temp file is deleted once the values have been read, or reading them has failed.
	if (System.IO.File.Exists(strFilePath)) {
		System.IO.File.Delete(strFilePath);
	}
	}
	var html = "";
    // Uses the Bengali template when the current language is "bn" and the English one otherwise.
    // If the file is missing, html stays "" and only the script is written.
    var sPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.6_en.html");
	if (Languages.GetLanguage() == "bn") {
        sPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.6_bn.html");
	}
    if (System.IO.File.Exists(sPath)) {
        var mushakHtml = System.IO.File.ReadAllText(sPath);
		// The template's placeholders {0}-{5} receive the business name, address, BIN, the
		// reference, the date and the joined table rows. Any other literal braces in the template
		// must be doubled, or string.Format throws.
		html = string.Format(mushakHtml, System.Net.WebUtility.HtmlEncode(_businessName), System.Net.WebUtility.HtmlEncode(_businessAddress), System.Net.WebUtility.HtmlEncode(_businessBIN), System.Net.WebUtility.HtmlEncode(_mushak66Reference), System.Net.WebUtility.HtmlEncode(_mushak66Date), string.Join("", aList));
		// Removes every script block from the filled template before it is written.
		var regex1 = new Regex(@"<script[^>]*>[\s\S]*?</script>");
		html = regex1.Replace(html, "");
    }

	// The form is written inside a Div built with "mushakPrint" and an inline padding and width
	// style.
	using (var div = this.Div(null, null, null, null, null, null, "mushakPrint", "padding: 30px;width: 0px;")) {
        Write(html);
	// The script replaces each table-cell button labelled 'Print' or 'মুদ্রণ' with one that calls
	// printDivMushak. That function joins the inner HTML of every .htmlTemplateMushak_6_6 element,
	// with page breaks between them, then prints it from a new window and closes that window. The
	// braces are doubled so the interpolated string emits them literally.
	Write($@"<script type=""text/javascript"">Array.from(document.querySelectorAll('td button')).forEach((element, index) => {{ if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') {{ element.parentElement.insertAdjacentHTML('beforeend', '<button class=""btn btn-default btn-sm"" style=""font-weight: bold; margin-right: 5px"" onclick=""printDivMushak()"">{Strings.PrintMushak}</button>'); element.remove() }} }}); /* print */ function printDivMushak() {{ var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_6')).forEach((element, index) => {{ printContents += element.innerHTML + '<p style=""page-break-after:always;""></p>'; }}); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }}</script>");
	}

}
    }
}
