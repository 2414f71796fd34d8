/*
 * Builds a per-item register for one stored record: it selects the ledger entries between the
 * record's from and to dates that come from sales invoices, receipts, production orders or journal
 * entries and that touch the record's item. Each transaction becomes one or more rows in shared
 * local state, which local functions apply duty to and append. The rows are written to a temporary
 * Excel workbook whose formulas carry each row's closing quantity and value into the next row's
 * opening. The workbook is saved and reopened twice, first to repair fractional value text and
 * then to read formatted cells into HTML rows, and the file is removed in a finally block. The
 * rows and business details fill an English or Bengali HTML template chosen by the current
 * language, and the result is written with a print script.
 */
using System.ComponentModel;
using HttpFramework.Html;
using ProtoBuf;
using System.Collections;
using System.Text.RegularExpressions;
using System.Runtime.InteropServices;
using MimeKit;
using System.Net.Mail;
using System.Data;
using System.Transactions;
using ClosedXML;
using ClosedXML.Excel;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;
using Query = TwoAccountsWebdotNet.Query;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s
{
	/// <summary>
	/// View of one stored register record, located by FileID and Key. It supplies a title, an edit
	/// form and the rendered register body.
	/// </summary>
	[ProtoContract]
	sealed class Mushak62View : NakedView<Model.Mushak62>
	{
		internal override string GetTitle()
		{
			// A missing record yields a null title through the null-conditional access instead of
			// throwing.
			var mushak62 = ApplicationData.Get(this.FileID).SingleOrDefault<Model.Mushak62>(key: this.Key);
			return mushak62?.FromDate.ToLocalShortDisplayString();
		}

		/// <summary>
		/// The form gets the same FileID and Key, so editing opens the record this view shows.
		/// </summary>
		override protected Form GetEditHandler()
		{
			var handler = new Mushak62Form();
			handler.FileID = this.FileID;
			handler.Key = this.Key;
			return handler;
		}
		/// <summary>
		/// Renders the report for record o. Returning early at any guard writes nothing at all, not
		/// even the template or the print script.
		/// </summary>
		protected override void InnerGet3(Model.Mushak62 o, string name)
		{
            // All percentage rates are divided by this value. For example, a rate of 15 gives 15 /
            // 100 = 0.15.
            int percent = 100;
            // Without an item there is nothing to filter the ledger by, so no report is produced.
            if (o?.Item == null)
				return;

            // Single is used here, so a file without exactly one business details record fails at
            // this line.
            var BusinessDetails = ApplicationData.Get(this.FileID).Single<Model.BusinessDetails>();
            string BusinessName = BusinessDetails.Name;
            // If the business has no name, the file identifier is shown in the header instead.
            if (string.IsNullOrWhiteSpace(BusinessName))
                BusinessName = FileID;
            string BusinessBin = "";
            if (BusinessDetails.CustomFields != null)
            {
                foreach (var x in BusinessDetails.CustomFields)
                {
                    // The business BIN on the form comes from a fixed business custom
                    // field. It stays empty when that field is absent.
                    if (x.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                    {
                        BusinessBin = x.Value.ToString();
                    }
                }
            }

            // A blank address is normalised to an empty string, so the template gets "" rather
            // than whitespace or null.
            string BusinessDetailsaddress = BusinessDetails.Address;
            if (string.IsNullOrWhiteSpace(BusinessDetailsaddress))
                BusinessDetailsaddress = "";

            // Keeps ledger lines of the four transaction types that carry this item and fall
            // within the inclusive date range. They are ordered by date with positive amounts
            // first, then grouped so that each transaction appears once. The query is deferred, so
            // the Any call, the main loop and the later check each run it again.
            var inventorytransactions = from x in new Query.GeneralLedger.GeneralLedger(this.FileID)
                                        where ((x.Transaction is Model.SalesInvoice) || (x.Transaction is Model.Receipt) || (x.Transaction is Model.ProductionOrder) || (x.Transaction is Model.JournalEntry))
                                        && (x.InventoryItem != null || x.NonInventoryItem != null || x.InventoryKit != null)
                                        where x.Item.Key.ToString() == o.Item.Value.ToString() && x.Date >= o.FromDate && x.Date <= o.ToDate && x.Transaction.IsGeneralLedgerTransaction()
                                        orderby x.Date, x.AccountAmount > 0 descending
                                        group x by x.Transaction into x
                                        select new
                                        {
                                            Transaction = x.Key,
                                            TransactionType = x.Key.GetType().Name
                                        }
                                        into x
                                        select x;

            // When no transaction touches the item in the range, the method stops before any
            // workbook or file is created.
            if (inventorytransactions == null || !inventorytransactions.Any())
                return;

			var database = ApplicationData.Get(FileID);
            var BaseCurrencies = ApplicationData.Get(FileID).Single<Model.BaseCurrency>();
            var Mushak63s = ApplicationData.Get(this.FileID).OfType<Model.Mushak63>().ToArray();

            // Builds an Excel number format from the file's stored separators and the base
            // currency's decimal places. The format is empty when no number format is stored.
            var dateAndNumberFormat = database.Single<Model.DateAndNumberFormat>();
            string numberFormat = "";
            if (!string.IsNullOrWhiteSpace(dateAndNumberFormat.NumberFormat))
            {
                using (var ms = new System.IO.MemoryStream(Convert.FromBase64String(dateAndNumberFormat.NumberFormat)))
                {
                    // The stored format is base64 text holding a protobuf message of separator
                    // parts.
                    var numberFormatParts = Serializer.Deserialize<Model.DateAndNumberFormat.NumberFormatParts>(ms);
                    var decimalPlaces = Convert.ToInt32(BaseCurrencies.DecimalPlaces);
                    System.Globalization.NumberFormatInfo pCustomFormat = new System.Globalization.NumberFormatInfo();
                    pCustomFormat.NumberDecimalDigits = decimalPlaces;
                    pCustomFormat.NumberDecimalSeparator = ".";
                    pCustomFormat.NumberGroupSeparator = numberFormatParts.GroupSeparator;
                    pCustomFormat.NumberGroupSizes = numberFormatParts.GroupSizes;
                    // Formats 123456789 with the custom separators and turns every non-zero digit
                    // into '#'. With "," in groups of 3 and 2 decimal places, "123,456,789.00"
                    // becomes "###,###,###.00". Because the integer part is all '#', a value below
                    // 1 shows without a leading zero, such as ".75"; later steps insert that zero.
                    numberFormat = Regex.Replace(123456789D.ToString("N", pCustomFormat), "[1-9]", "#");
                }
            }

            string ItemName = "";
            // The item key can name any of the three item kinds. The first one found supplies the
            // name, and the name is null if none matches.
            Model.InventoryItem InventoryItem = database.SingleOrDefault<Model.InventoryItem>(key: o.Item.Value);
            Model.NonInventoryItem NonInventoryItem = database.SingleOrDefault<Model.NonInventoryItem>(key: o.Item.Value);
            Model.InventoryKit InventoryKit = database.SingleOrDefault<Model.InventoryKit>(key: o.Item.Value);

            ItemName = InventoryItem?.NameWithCode ?? NonInventoryItem?.NameWithCode ?? InventoryKit?.NameWithCode ?? null;

            // Fields of the row being built. Both branches of the main loop overwrite them before
            // AddRow, and the local functions read and write them as captured variables.
            string Date = "";
            decimal? OpeningQty = null;
            decimal? OpeningValue = null;
            decimal? ProductionQty = null;
            string ProductionValue = "";
            string ClientName = "";
            string ClientAddress = "";
            string ClientBIN = "";
            string invoiceRefNoDate = "";
            string SaleDate = "";
            string Description = "";
            decimal? SoldQty = null;
            decimal? TaxableValue = null;
            decimal? SupplementaryDuty = null;
            decimal? VAT = null;
            string TransactionType = "";

            // Duty state is shared with ApplySupplementaryDuty. It must be reset before each row,
            // or a previous row's rate or duty VAT would carry over.
            string supplementaryDutyRate = "";
            decimal taxRate = 0;
            decimal supplementaryDutyVat = 0;

            var htmlRows = new List<string>();

            // The workbook goes to a uniquely named file under a fixed folder in the temp
            // directory, so concurrent renders do not collide. The folder is created on first use.
            Guid guid = Guid.NewGuid();
            string directory = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanlaToWebdotNet");
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }
            var pathexcel = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanlaToWebdotNet", guid.ToString() + ".xlsx");

            // The in-memory workbook lives until the method ends. Rows start at 1 with no header
            // row, so the row number doubles as the serial number.
            using var thisBook = new XLWorkbook();
            var thisSheet = thisBook.Worksheets.Add("LanlaToWeb");
            var xSerialNo = 1;

            // Each row's values are collected here first, so the workbook is written in one pass
            // after all transactions are read.
            var list = new List<(string Date, string OpeningQty, string OpeningValue, string ProductionQty, string ProductionValue, string ClientName, string ClientAddress, string ClientBIN, string InvoiceRefNoDate, string SaleDate, string Description, string SoldQty, string TaxableValue, string SupplementaryDuty, string VAT, string TransactionType)>();

            // Joins the reference and date with a dash. A blank reference still keeps the
            // separator, for example " — " followed by the date.
            string ReferenceAndDate(string reference, string date)
            {
                return (string.IsNullOrWhiteSpace(reference) ? "" : reference) + " — " + date;
            }

            // Computes supplementary duty and the VAT on that duty for one line group, when the
            // item exists and has the given custom field. The caller must set TaxableValue before
            // calling, because the duty is derived from it.
            void ApplySupplementaryDuty(bool itemFound, Dictionary<Guid, string> customFields, string customFieldKey, IEnumerable<Query.GeneralLedger.GeneralLedgerTransaction> lineGroup)
            {
                if (!itemFound)
                    return;

                if (customFields != null)
                {
                    // A field value that does not parse as a number is treated as a rate of "0".
                    foreach (var field in customFields)
                    {
                        if (field.Key.ToString() == customFieldKey)
                        {
                            supplementaryDutyRate = field.Value.ToString();
                            if (!double.TryParse(supplementaryDutyRate, out _))
                                supplementaryDutyRate = "0";
                        }
                    }
                }

                // An empty rate means the field was not found, since the caller resets the rate to
                // "" before each call. The duty then stays at the caller's value of 0.
                if (string.IsNullOrWhiteSpace(supplementaryDutyRate))
                    return;

                decimal supplementaryDutyPercent = decimal.Parse(supplementaryDutyRate);
                // Every ledger line recomputes the same duty. The tax rate comes from the last
                // line with a tax code, and it stays at its prior value when no line has one.
                foreach (var transaction in lineGroup)
                {
                    if (transaction.TaxCode != null)
                        taxRate = ApplicationData.Get(FileID).SingleOrDefault<Model.TaxCode>(key: transaction.TaxCode.Key).GetTaxRateMushak();

                    // The supplementary duty rate is a percent held in an item custom field, so
                    // percent (100) acts as the divisor. For example, a taxable value of 1,000
                    // at 20 gives 200.
                    SupplementaryDuty = TaxableValue * supplementaryDutyPercent / percent;
                    decimal supplementaryDutyAmount = decimal.Parse(SupplementaryDuty.ToString());
                    // VAT on the duty is added only for a nonzero tax rate. For example, a duty of
                    // 200 at 15 gives round(200 * 15 / 100) = 30.
                    if (taxRate.ToString() != "0.0" && taxRate != 0)
                        supplementaryDutyVat = BaseCurrencies.Round(supplementaryDutyAmount * taxRate / percent);
                }
            }

            // Snapshots the current row fields as text. SoldQty uses plain ToString while the
            // amounts use ToNumberString.
            void AddRow()
            {
                list.Add((Date, OpeningQty.ToNumberString(), OpeningValue.ToNumberString(), ProductionQty.ToNumberString(), ProductionValue, ClientName, ClientAddress, ClientBIN, invoiceRefNoDate, SaleDate, Description, SoldQty.ToString(), TaxableValue.ToNumberString(), SupplementaryDuty.ToNumberString(), VAT.ToNumberString(), TransactionType));
            }

            // Each grouped transaction can add zero rows, one row, or one row per matching
            // transaction line, depending on its type.
            foreach (var entry in inventorytransactions)
            {
                // Only ledger lines tied to a transaction line are kept. These feed the per-line
                // grouping for invoices and receipts.
                var lineTransactions = entry.Transaction.GetGeneralLedgerTransactions(database).Where(x => x.TransactionLine != null).ToArray();

                // Sets the reference text for the current transaction. Invoices, debit and credit
                // notes and sales quotes use the issue date, and the other types use their Date.
                // The value stays on every row this transaction adds.
                if (entry.Transaction is Model.Receipt receipt)
                    invoiceRefNoDate = ReferenceAndDate(receipt.Reference, receipt.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.Payment payment)
                    invoiceRefNoDate = ReferenceAndDate(payment.Reference, payment.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.PurchaseQuote purchaseQuote)
                    invoiceRefNoDate = ReferenceAndDate(purchaseQuote.Reference, purchaseQuote.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.PurchaseOrder purchaseOrder)
                    invoiceRefNoDate = ReferenceAndDate(purchaseOrder.Reference, purchaseOrder.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.PurchaseInvoice purchaseInvoice)
                    invoiceRefNoDate = ReferenceAndDate(purchaseInvoice.Reference, purchaseInvoice.IssueDate.ToLocalShortDisplayString());
                if (entry.Transaction is Model.DebitNote debitNote)
                    invoiceRefNoDate = ReferenceAndDate(debitNote.Reference, debitNote.IssueDate.ToLocalShortDisplayString());
                if (entry.Transaction is Model.SalesQuote salesQuote)
                    invoiceRefNoDate = ReferenceAndDate(salesQuote.Reference, salesQuote.IssueDate.ToLocalShortDisplayString());
                if (entry.Transaction is Model.SalesOrder salesOrder)
                    invoiceRefNoDate = ReferenceAndDate(salesOrder.Reference, salesOrder.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.SalesInvoice salesInvoice)
                    invoiceRefNoDate = ReferenceAndDate(salesInvoice.Reference, salesInvoice.IssueDate.ToLocalShortDisplayString());
                if (entry.Transaction is Model.CreditNote creditNote)
                    invoiceRefNoDate = ReferenceAndDate(creditNote.Reference, creditNote.IssueDate.ToLocalShortDisplayString());
                if (entry.Transaction is Model.ExpenseClaim expenseClaim)
                    invoiceRefNoDate = ReferenceAndDate(expenseClaim.Reference, expenseClaim.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.JournalEntry journal)
                    invoiceRefNoDate = ReferenceAndDate(journal.Reference, journal.Date.ToLocalShortDisplayString());
                if (entry.Transaction is Model.ProductionOrder production)
                    invoiceRefNoDate = ReferenceAndDate(production.Reference, production.Date.ToLocalShortDisplayString());

                // A journal entry is reported only when its line amounts sum to zero, when it is
                // marked as a sale for tax purposes, and when its tax lines give a rate.
                if (entry.Transaction is Model.JournalEntry)
                {
                    if (entry.Transaction.GetGeneralLedgerTransactions(ApplicationData.Get(FileID)).Where(x => x.TransactionLine != null).Sum(x => x.TransactionAmount) == 0)
                    {
                        var journalEntry = ApplicationData.Get(FileID).SingleOrDefault<Model.JournalEntry>(key: entry.Transaction.Key);
                        var journalTransactions = entry.Transaction.GetGeneralLedgerTransactions(database);
                        // Credit lines count only when some ledger line on the same transaction
                        // line carries this item, so credits for other items in the journal are
                        // left out.
                        var creditLines = journalTransactions.Where(x => x.TransactionLine != null && x.Credit.HasValue && journalTransactions.Any(y => y.TransactionLine == x.TransactionLine && y.Item != null && y.Item.Key.ToString() == o.Item.Value.ToString())).ToArray();
                        // Takes the rate of the first tax line. When no tax line gives a rate, the
                        // string is empty and the journal adds no rows.
                        string journalTaxRate = journalTransactions.Where(x => x.IsTaxTransaction).Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                        if (journalEntry.ForTaxPurposesThisIs == Model.Enums.TaxTransactionType.Sale && !string.IsNullOrWhiteSpace(journalTaxRate))
                        {
                            // One row is added per journal line that holds item credits.
                            foreach (var lineGroup in creditLines.GroupBy(x => x.TransactionLine))
                            {
                                var inventoryItem = database.SingleOrDefault<Model.InventoryItem>(key: o.Item.Value);
                                var nonInventoryItem = database.SingleOrDefault<Model.NonInventoryItem>(key: o.Item.Value);

                                Date = lineGroup.Max(x => x.Date).ToLocalShortDisplayString();
                                OpeningQty = 0;
                                OpeningValue = 0;
                                ProductionQty = 0;
                                ProductionValue = "0";

                                // The customer is taken from the first journal line with a
                                // receivable customer that loads. If there is none, the ledger
                                // line's customer or contact is used.
                                var customer = journalEntry.Lines?
                                    .Where(line => line.AccountsReceivableCustomer.HasValue)
                                    .Select(line => database.SingleOrDefault<Model.Customer>(key: line.AccountsReceivableCustomer.Value))
                                    .FirstOrDefault(x => x != null);

                                ClientName = customer?.GetCodeAndName() ?? lineGroup.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                                ClientAddress = customer?.BillingAddress ?? lineGroup.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                                // The client BIN is read from a fixed customer custom field. It
                                // falls back to the ledger line's customer and then to "".
                                ClientBIN = customer?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))
                                    ?? lineGroup.Select(x => x.Customer?.CustomFields?.GetValueOrDefault(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2"))).FirstOrDefault()
                                    ?? "";

                                // Whitespace-only values are normalised to "" so the cells stay
                                // blank.
                                if (string.IsNullOrWhiteSpace(ClientName))
                                    ClientName = "";
                                if (string.IsNullOrWhiteSpace(ClientAddress))
                                    ClientAddress = "";
                                if (string.IsNullOrWhiteSpace(ClientBIN))
                                    ClientBIN = "";
                                if (string.IsNullOrWhiteSpace(invoiceRefNoDate))
                                    invoiceRefNoDate = "";

                                SaleDate = lineGroup.Max(x => x.Date).ToLocalShortDisplayString();
                                Description = lineGroup.Key.GetDescriptionOrNull(entry.Transaction);
                                SoldQty = lineGroup.Key.GetQty(entry.Transaction) ?? 0;
                                // Taxable value sums the non-tax lines and the tax lines without a
                                // component, then flips the sign. A sum of -1,000 becomes 1,000.
                                TaxableValue = lineGroup.Where(x => !x.IsTaxTransaction || string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount) * -1;

                                // Resets the duty state for this row before both duty calls.
                                SupplementaryDuty = 0;
                                supplementaryDutyRate = "";
                                taxRate = 0;
                                supplementaryDutyVat = 0;
                                // Inventory and non-inventory items keep the duty rate in
                                // different custom fields. Only the call whose item exists
                                // proceeds past its first check.
                                ApplySupplementaryDuty(inventoryItem != null, inventoryItem?.CustomFields, "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca", lineGroup);
                                ApplySupplementaryDuty(nonInventoryItem != null, nonInventoryItem?.CustomFields, "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc", lineGroup);
                                // The duty is rounded to the base currency only after both calls,
                                // and a null duty becomes 0.
                                SupplementaryDuty = BaseCurrencies.Round(SupplementaryDuty.GetValueOrDefault());

                                // Journal VAT sums TaxAmount over credited tax lines with a
                                // component, flips the sign, and adds the VAT on duty. For
                                // example, 150 + 30 gives 180.
                                VAT = lineGroup.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent) && x.TaxAmount.HasValue && x.Credit.HasValue).Sum(x => x.TaxAmount.Value) * -1 + supplementaryDutyVat;
                                TransactionType = entry.TransactionType.ToString();

                                AddRow();
                            }
                        }
                    }
                }

                // A production order adds exactly one row. It has a production quantity and value
                // only when its finished item is this item; otherwise those are 0.
                if (entry.Transaction is Model.ProductionOrder productionOrder)
                {
                    // Cost-of-goods ledger lines for this order are kept only when the order
                    // finishes this item, so the list is empty otherwise.
                    var productionTransactions = new Query.GeneralLedger.GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
                        .Where(x => x.Transaction == entry.Transaction && productionOrder.FinishedInventoryItem.HasValue && productionOrder.FinishedInventoryItem.Value.ToString() == o.Item.Value.ToString())
                        .ToArray();

                    Date = productionOrder.Date.ToLocalShortDisplayString();
                    OpeningQty = 0;
                    OpeningValue = 0;
                    ProductionQty = productionOrder.FinishedInventoryItem.HasValue && productionOrder.FinishedInventoryItem.Value.ToString() == o.Item.Value.ToString() ? productionOrder.Qty : 0;
                    // Production value is the rounded base amount posted to inventory on hand,
                    // excluding cost-of-goods lines. It is stored as text and parsed back when
                    // written to the sheet.
                    ProductionValue = BaseCurrencies.Round(productionTransactions.Where(x => x.InventoryItem != null && !x.IsCostOfGoodsSold && x.GeneralLedgerAccount.IsInventoryOnHand).Sum(x => x.BaseAmount)).ToString();
                    ClientName = "";
                    ClientAddress = "";
                    ClientBIN = "";
                    SaleDate = productionOrder.Date.ToLocalShortDisplayString();
                    Description = "";
                    SoldQty = 0;
                    TaxableValue = 0;
                    SupplementaryDuty = 0;
                    VAT = 0;
                    TransactionType = entry.TransactionType.ToString();

                    AddRow();
                }

                // Invoices and receipts take both the customer and the VAT from their own ledger
                // lines.
                if (entry.Transaction is Model.SalesInvoice || entry.Transaction is Model.Receipt)
                {
                    // One report row is produced per transaction line. The ledger lines of that
                    // line (amount and tax components) are grouped together.
                    // Only the invoice's lines of this item go in its register.
                    foreach (var lineGroup in lineTransactions.GroupBy(x => x.TransactionLine).Where(x => x.Any(y => y.Item?.Key == o.Item)))
                    {
                        // Both lookups decide which custom field, if any, supplies the duty rate
                        // below.
                        var inventoryItem = database.SingleOrDefault<Model.InventoryItem>(key: o.Item.Value);
                        var nonInventoryItem = database.SingleOrDefault<Model.NonInventoryItem>(key: o.Item.Value);

                        Date = lineGroup.Max(x => x.Date).ToLocalShortDisplayString();
                        OpeningQty = 0;
                        OpeningValue = 0;
                        ProductionQty = 0;
                        ProductionValue = "0";

                        ClientName = lineGroup.Select(x => x.Customer?.GetCodeAndName() ?? x.Contact).FirstOrDefault();
                        ClientAddress = lineGroup.Select(x => x.Customer?.BillingAddress).FirstOrDefault();
                        // Takes the BIN from the first line whose customer has the fixed BIN
                        // field. The result is null when there is none, and the check below turns
                        // it into "".
                        ClientBIN = lineGroup
                            .Where(x => x.Customer?.CustomFields != null && x.Customer.CustomFields.ContainsKey(new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")))
                            .Select(x => x.Customer.CustomFields[new Guid("5730592d-e968-45c8-91d8-ff2b31738fc2")])
                            .FirstOrDefault();

                        if (string.IsNullOrWhiteSpace(ClientName))
                            ClientName = "";
                        if (string.IsNullOrWhiteSpace(ClientAddress))
                            ClientAddress = "";
                        if (string.IsNullOrWhiteSpace(ClientBIN))
                            ClientBIN = "";
                        if (string.IsNullOrWhiteSpace(invoiceRefNoDate))
                            invoiceRefNoDate = "";

                        SaleDate = lineGroup.Max(x => x.Date).ToLocalShortDisplayString();
                        Description = lineGroup.Key.GetDescriptionOrNull(entry.Transaction);
                        SoldQty = lineGroup.Key.GetQty(entry.Transaction) ?? 0;
                        TaxableValue = lineGroup.Where(x => !x.IsTaxTransaction || string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount) * -1;

                        SupplementaryDuty = 0;
                        supplementaryDutyRate = "";
                        taxRate = 0;
                        supplementaryDutyVat = 0;
                        ApplySupplementaryDuty(inventoryItem != null, inventoryItem?.CustomFields, "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca", lineGroup);
                        ApplySupplementaryDuty(nonInventoryItem != null, nonInventoryItem?.CustomFields, "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc", lineGroup);
                        SupplementaryDuty = BaseCurrencies.Round(SupplementaryDuty.GetValueOrDefault());

                        // Unlike the journal branch, VAT here sums TransactionAmount of the
                        // component tax lines before the sign flip and the added duty VAT.
                        VAT = lineGroup.Where(x => x.IsTaxTransaction && !string.IsNullOrWhiteSpace(x.TaxComponent)).Sum(x => x.TransactionAmount) * -1 + supplementaryDutyVat;
                        TransactionType = entry.TransactionType.ToString();

                        AddRow();
                    }
                }
            }

            // Writes one sheet row per collected row. Columns: 1 serial, 2 date, 3–4 opening
            // quantity and value, 5–6 production, 7–8 totals, 9–14 client and document, 15–18 sold
            // quantity, taxable value, duty and VAT, 19–20 closing quantity and value, 21 type.
            foreach (var row in list)
            {
                thisSheet.Cell(xSerialNo, 1).Value = (XLCellValue)xSerialNo;
                thisSheet.Cell(xSerialNo, 2).Value = (XLCellValue)row.Date;
                thisSheet.Cell(xSerialNo, 3).Value = (XLCellValue)row.OpeningQty;
                thisSheet.Cell(xSerialNo, 4).Value = (XLCellValue)row.OpeningValue;
                thisSheet.Cell(xSerialNo, 4).Style.NumberFormat.Format = numberFormat;

                // From the second row on, opening quantity and value are formulas pointing at the
                // previous row's closing columns S and T, which makes a running balance.
                if (xSerialNo > 1)
                {
                    var previousRow = xSerialNo - 1;

                    thisSheet.Cell(xSerialNo, 3).FormulaA1 = "=S" + previousRow;
                    thisSheet.Cell(xSerialNo, 4).FormulaA1 = "=T" + previousRow; 
                    thisSheet.Cell(xSerialNo, 4).Style.NumberFormat.Format = numberFormat;
                }

                thisSheet.Cell(xSerialNo, 5).Value = (XLCellValue)row.ProductionQty;
                // ProductionValue holds either "0" or a rounded amount as text, so it parses back
                // to a decimal here.
                thisSheet.Cell(xSerialNo, 6).Value = (XLCellValue)decimal.Parse(row.ProductionValue);
                thisSheet.Cell(xSerialNo, 6).Style.NumberFormat.Format = numberFormat;

                // Columns G and H hold opening plus production for quantity and for value.
                thisSheet.Cell(xSerialNo, 7).FormulaA1 = $"=(C{xSerialNo}+E{xSerialNo})";
                thisSheet.Cell(xSerialNo, 8).FormulaA1 = $"=(D{xSerialNo}+F{xSerialNo})";
                thisSheet.Cell(xSerialNo, 8).Style.NumberFormat.Format = numberFormat;

                thisSheet.Cell(xSerialNo, 9).Value = (XLCellValue)row.ClientName;
                thisSheet.Cell(xSerialNo, 10).Value = (XLCellValue)row.ClientAddress;
                thisSheet.Cell(xSerialNo, 11).Value = (XLCellValue)row.ClientBIN;
                thisSheet.Cell(xSerialNo, 12).Value = (XLCellValue)row.InvoiceRefNoDate;
                thisSheet.Cell(xSerialNo, 13).Value = (XLCellValue)row.SaleDate;
                thisSheet.Cell(xSerialNo, 14).Value = (XLCellValue)row.Description;
                thisSheet.Cell(xSerialNo, 15).Value = (XLCellValue)row.SoldQty;

                thisSheet.Cell(xSerialNo, 16).Value = (XLCellValue)row.TaxableValue;
                thisSheet.Cell(xSerialNo, 16).Style.NumberFormat.Format = numberFormat;
                thisSheet.Cell(xSerialNo, 17).Value = (XLCellValue)row.SupplementaryDuty;
                thisSheet.Cell(xSerialNo, 17).Style.NumberFormat.Format = numberFormat;
                thisSheet.Cell(xSerialNo, 18).Value = (XLCellValue)row.VAT;
                thisSheet.Cell(xSerialNo, 18).Style.NumberFormat.Format = numberFormat;

                // Closing equals opening plus production minus sold, for both quantity and value.
                // For example, with opening 10 and sold 4, S gives 10 + 0 - 4 = 6.
                thisSheet.Cell(xSerialNo, 19).FormulaA1 = $"=C{xSerialNo}+E{xSerialNo}-O{xSerialNo}";
                thisSheet.Cell(xSerialNo, 20).FormulaA1 = $"=D{xSerialNo}+F{xSerialNo}-P{xSerialNo}";

                // The first row has no previous row. A production order closes at C+E and D+F. Any
                // other type closes at its own sold quantity O and taxable value P.
                if (xSerialNo == 1)
                {
                    thisSheet.Cell(xSerialNo, 19).FormulaA1 = $"=C{xSerialNo}+E{xSerialNo}";
                    if (row.TransactionType != "ProductionOrder")
                        thisSheet.Cell(xSerialNo, 19).FormulaA1 = $"O{xSerialNo}";

                    thisSheet.Cell(xSerialNo, 20).FormulaA1 = $"=D{xSerialNo}+F{xSerialNo}";
                    if (row.TransactionType != "ProductionOrder")
                        thisSheet.Cell(xSerialNo, 20).FormulaA1 = $"P{xSerialNo}";
                }
                thisSheet.Cell(xSerialNo, 20).Style.NumberFormat.Format = numberFormat;

                thisSheet.Cell(xSerialNo, 21).Value = (XLCellValue)row.TransactionType;

                xSerialNo += 1;
            }

            // If no rows were collected, the method stops before the totals row and the template
            // are written. The temporary file was never saved, and the finally block that removes
            // it has not been reached.
            if (!list.Any())
                return;
            // The totals row sits just below the last data row. Quantities and values in columns
            // C, D, G and H are summed, and the closing columns repeat the last row's S and T.
            int lastRowUsed = thisSheet.LastRowUsed().RowNumber() + 1;
            thisSheet.Cell(lastRowUsed, 3).FormulaA1 = "=SUM(C1:C" + (lastRowUsed - 1) + ")";
            thisSheet.Cell(lastRowUsed, 4).FormulaA1 = "=SUM(D1:D" + (lastRowUsed - 1) + ")";
            thisSheet.Cell(lastRowUsed, 4).Style.NumberFormat.Format = numberFormat;
            thisSheet.Cell(lastRowUsed, 7).FormulaA1 = "=SUM(G1:G" + (lastRowUsed - 1) + ")";
            thisSheet.Cell(lastRowUsed, 7).Style.NumberFormat.Format = numberFormat;
            thisSheet.Cell(lastRowUsed, 8).FormulaA1 = "=SUM(H1:H" + (lastRowUsed - 1) + ")";
            thisSheet.Cell(lastRowUsed, 8).Style.NumberFormat.Format = numberFormat;
            thisSheet.Cell(lastRowUsed, 19).FormulaA1 = "=S" + (lastRowUsed - 1);
            thisSheet.Cell(lastRowUsed, 20).FormulaA1 = "=T" + (lastRowUsed - 1);
            thisSheet.Cell(lastRowUsed, 20).Style.NumberFormat.Format = numberFormat;

            // The formatted closing totals are read now for the HTML total row. Each later pass
            // reads them from the saved file again.
            string Result = thisSheet.Cell(lastRowUsed, 19).GetFormattedString();
            string Result2 = thisSheet.Cell(lastRowUsed, 20).GetFormattedString();

            // Only the first "." is replaced. For example, ".75" becomes "0.75" and "-.75" becomes
            // "-0.75".
            if (Result.StartsWith(".") || Result.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(Result, "0.", 1);
                Result = newText;
            }

            if (Result2.StartsWith(".") || Result2.StartsWith("-."))
            {
                Regex regex = new Regex(Regex.Escape("."));
                string newText = regex.Replace(Result2, "0.", 1);
                Result2 = newText;
            }

            // The finally block removes the temp file even if a save, reload or read in between
            // throws.
            try
            {
            thisBook.SaveAs(pathexcel);

            if (inventorytransactions != null && inventorytransactions.Any())
			{
                // The saved file is reopened so formulas are read back as formatted text and
                // fractional values can be rewritten.
                using var thisBook22 = new XLWorkbook(pathexcel);
                var thisSheet22 = thisBook22.Worksheet(1);

                var lastRowUsed22 = thisSheet22.LastRowUsed().RowNumber();
                var lastColumnUsed22 = thisSheet22.LastColumnUsed().ColumnNumber();

                int columnStartsFrom22 = 1;
                int rowStartsFrom22 = 1;
                // Scans every used cell row by row, and the column counter resets to 1 after each
                // row.
                while (rowStartsFrom22 <= lastRowUsed22)
                {
                    while (columnStartsFrom22 <= lastColumnUsed22)
                    {
                        var cellValue = thisSheet22.Cell(rowStartsFrom22, columnStartsFrom22).GetFormattedString();

                        double parsedNumber;
                        bool isNumeric = double.TryParse(cellValue, out parsedNumber);

                        // Catches numeric text with no leading zero, which the '#' format produces
                        // for values below 1.
                        if (cellValue.StartsWith(".") || cellValue.StartsWith("-."))
                        {
                            if ((isNumeric))
                            {
                                Regex regex = new Regex(Regex.Escape("."));
                                string newText = regex.Replace(cellValue, "0.", 1);
                                // The rewrite skips the totals row and the quantity columns 3, 5,
                                // 7, 15 and 19. The rewritten cell becomes text such as "0.75", so
                                // any formula in it is replaced.
                                if (!(thisSheet22.LastRowUsed().RowNumber() == rowStartsFrom22) && (!(columnStartsFrom22 == 3) && !(columnStartsFrom22 == 5) && !(columnStartsFrom22 == 7) && !(columnStartsFrom22 == 15) && !(columnStartsFrom22 == 19)))
                                {
                                    thisSheet22.Cell(rowStartsFrom22, columnStartsFrom22).Value = (XLCellValue)newText;
                                    thisSheet22.Cell(rowStartsFrom22, columnStartsFrom22).Style.NumberFormat.Format = numberFormat;
                                }
                            }
                        }


                        columnStartsFrom22++;
                    }
                    rowStartsFrom22++;
                    columnStartsFrom22 = 1;
                }
                // The repaired workbook overwrites the same temp file.
                thisBook22.SaveAs(pathexcel);
            }

            // Reopens the file a third time and reads the formatted, repaired text into HTML.
            using var wbook = new XLWorkbook(pathexcel);
            var sheet1 = wbook.Worksheet(1);

            // Rows are written from 1 without gaps, so the count of used rows equals the last row
            // number.
            var rowCount = sheet1.RowsUsed().Count();
            for (int j = 1; j <= rowCount; j++)
            {
                var elem = "";
                // Data rows become 21 HTML-encoded cells, with the text columns 9 to 13 aligned
                // left.
                if (sheet1.LastRowUsed().RowNumber() != j)
                {
                    elem = $"<tr>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 1).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 2).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 3).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 4).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 5).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 6).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 7).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 8).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 9).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 10).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 11).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 12).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 13).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 14).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 15).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 16).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 17).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 18).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 19).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 20).GetFormattedString())}</td>" +
                        $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(sheet1.Cell(j, 21).GetFormattedString())}</td>" +
                        $" </tr>";

                    htmlRows.Add(elem);

                }

                // The last row becomes the total row. Only the closing quantity and value from
                // Result and Result2 are shown; the other cells are empty.
                if (sheet1.LastRowUsed().RowNumber() == j)
                {
                    elem = $"<tr>" +
                        $" <td class=\"tg-6ic8\" colspan=\"2\">Total :</td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\"></td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\"></td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(Result)}</td>" +
                        $" <td class=\"tg-fymr\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(Result2)}</td>" +
                        $" <td class=\"tg-fymr\"></td>" +
                        $" </tr>";

                    htmlRows.Add(elem);
                }
            }

            }
            finally
            {
            // Deletes the temp file whether or not the steps above succeeded.
            if (System.IO.File.Exists(pathexcel))
            {
                System.IO.File.Delete(pathexcel);
            }
            }
              
            // Stays empty when the template file is missing. In that case only the wrapper and the
            // print script are written.
            var ReportContent = "";

            var defaultPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "En", "Mushak_6.2_en.html");

            // The language "bn" selects the Bengali template, and every other language uses the
            // English one.
            if (TwoAccountsWebdotNet.Globalization.Languages.GetLanguage() == "bn")
                defaultPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Bn", "Mushak_6.2_bn.html");

            if (System.IO.File.Exists(defaultPath))
            {
                var text2 = System.IO.File.ReadAllText(defaultPath); //Defined in an external file

                // The template has placeholders {0} to {4}: business name, address,
                // BIN, item name and the table rows. Any literal braces in the template
                // must be doubled or string.Format throws.
                var text = string.Format(text2, 
                    System.Net.WebUtility.HtmlEncode(BusinessName), 
                    System.Net.WebUtility.HtmlEncode(BusinessDetailsaddress), 
                    System.Net.WebUtility.HtmlEncode(BusinessBin), 
                    System.Net.WebUtility.HtmlEncode(ItemName), 
                    string.Join("", htmlRows)
                );
                // Script blocks in the filled template are stripped, so the only script on the
                // page is the one written below.
                text = new Regex("<script[^>]*>[\\s\\S]*?</script>").Replace(text, "");

                ReportContent = text;
            }
            // The register goes inside a div with the mushakPrint class.
            using (this.Div(class_: "mushakPrint", style: "padding: 30px;width: 0px;"))
            {
                this.Write(ReportContent);
                // Replaces table buttons carrying either print label with a button that calls
                // printDivMushak. That function joins the inner HTML of every element with the
                // htmlTemplateMushak_6_2 class, adds a page break after each, and prints them from
                // a new window.
                this.Write("<script type=\"text/javascript\">Array.from(document.querySelectorAll('td button')).forEach((element, index) => { if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + TwoAccountsWebdotNet.Globalization.Strings.PrintMushak + "</button>'); element.remove() } }); /* print */ function printDivMushak() { var printContents = ''; Array.from(document.querySelectorAll('.htmlTemplateMushak_6_2')).forEach((element, index) => { printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); winPrint.document.write(printContents); winPrint.document.close(); winPrint.focus(); winPrint.print(); winPrint.close(); }</script>");
            }
        }
    }
}
