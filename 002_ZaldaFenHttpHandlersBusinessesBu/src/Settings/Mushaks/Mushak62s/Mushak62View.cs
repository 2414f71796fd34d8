/*
 * Builds a printable register for the stock item chosen in a Mushak62 record, covering that
 * record's date range. GetTitle and GetEditHandler both resolve the record through FileID and Key.
 * InnerGet3 does the work. It reads matching general-ledger entries and turns each qualifying
 * journal entry, production order, sales invoice or receipt line into a 16-field tuple. It writes
 * the tuples into a ClosedXML sheet whose formulas chain running quantity and value balances,
 * saves the sheet to a temporary file, patches leading-dot numbers and reloads it to read
 * formatted cells back as HTML rows. Finally it fills an HTML template with the business details
 * and the rows, deletes the file, and writes the result with a script that swaps in its own print
 * button.
 */
using ClosedXML.Excel;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Mushaks.Mushak62s;

/// <summary>
/// The protobuf-net contract attribute lets the view's state be serialized with that library.
/// </summary>
[ProtoContract]
internal sealed class Mushak62View : NakedView<Mushak62>
{
    /// <summary>
    /// Looks up the Mushak62 record by FileID and Key and uses its FromDate as the title. It
    /// returns null when no record exists under that key.
    /// </summary>
    internal override string? GetTitle()
    {
        var o = LanlaToWebdotNet.ApplicationData.Get(FileID).SingleOrDefault<Mushak62>(Key);
        if (o == null)
            return null;
        return o.FromDate.ToLocalShortDisplayString();
    }

    /// <summary>
    /// Returns a Mushak62Form bound to the same FileID and Key, so edits apply to the record this
    /// view shows.
    /// </summary>
    protected override Form? GetEditHandler() =>
        new Mushak62Form()
            {
                FileID = FileID,
                Key = Key,
            };

    /// <summary>
    /// Writes nothing when the record is missing, has no item, or no ledger entry matches.
    /// Otherwise it writes the filled template and the print script in one div.
    /// </summary>
    protected override void InnerGet3(Mushak62 o, string name)
    {

        // Divisor that turns an item custom-field value into a percentage of a row's value. For
        // example, a value of 1000 with a field of 20 gives 1000 * 20 / 100 = 200.
        int decimals = 100;

        if (o is null || !o.Item.HasValue) return;

        // The business name falls back to FileID when it is blank, so the header is never empty.
        var D = ApplicationData.Get(FileID).Single<BusinessDetails>();
        string DName = D.Name;
        if (string.IsNullOrWhiteSpace(DName)) DName = FileID;

        // Takes the value of the business custom field under the fixed key. It stays an empty
        // string when the field is absent or there are no custom fields.
        string DbinNumber = "";
        if (D.CustomFields is not null)
        {
            foreach (var cf in D.CustomFields)
            {
                if (cf.Key.ToString() == "8987235c-6236-4317-94c6-b1cefadfbb5d")
                {
                    DbinNumber = cf.Value.ToString();
                }
            }
        }

        string Dadd = D.Address;
        if (string.IsNullOrWhiteSpace(Dadd)) Dadd = "";
        // Keeps entries from four transaction kinds that carry an item and match the selected item
        // by key string. Both date bounds are inclusive. Within a date, ThenByDescending on a bool
        // puts positive AccountAmount entries first. The query is lazy, so the Any check and the
        // later loop each enumerate it.
        var rr = new GeneralLedger(FileID)
                               .Where(x => (x.Transaction is SalesInvoice
                                        || x.Transaction is Receipt
                                        || x.Transaction is ProductionOrder
                                        || x.Transaction is JournalEntry)
                                        && (x.InventoryItem is not null || x.NonInventoryItem is not null || x.InventoryKit is not null))
                               .Where(x => x.Item.Key.ToString() == o.Item.Value.ToString()
                                        && x.Date >= o.FromDate
                                        && x.Date <= o.ToDate
                                        && x.Transaction.IsGeneralLedgerTransaction())
                               .OrderBy(x => x.Date)
                               .ThenByDescending(x => x.AccountAmount > 0);

        // Collapses the entries to one element per distinct transaction. TransactionType is the
        // runtime class name, later stored in column 21 and compared with "ProductionOrder".
        var x1_5 = rr.GroupBy(x => x.Transaction)
                     .Select(x => new { Transaction = x.Key, TransactionType = x.Key.GetType().Name });

        if (x1_5 is null || !x1_5.Any())
            return;

        var app = ApplicationData.Get(FileID);

        var baseCurrency = ApplicationData.Get(FileID).Single<BaseCurrency>();

        // The number format stays an empty string unless the business has a stored format. That
        // format is base64 text holding a protobuf NumberFormatParts message.
        var dnf = app.Single<DateAndNumberFormat>(); string? nf = "";

        if (!string.IsNullOrWhiteSpace(dnf.NumberFormat))
        {
            using (var stream = new MemoryStream(Convert.FromBase64String(dnf.NumberFormat)))
            {
                var type = ProtoBuf.Serializer.Deserialize<DateAndNumberFormat.NumberFormatParts>(stream);

                // Decimal places come from the base currency and the separator is forced to ".".
                // Grouping comes from the stored parts.
                System.Globalization.NumberFormatInfo NFI = new();
                NFI.NumberDecimalDigits = Convert.ToInt32(baseCurrency.DecimalPlaces);
                NFI.NumberDecimalSeparator = ".";
                NFI.NumberGroupSeparator = type.GroupSeparator;
                NFI.NumberGroupSizes = type.GroupSizes;

                var num = 123456789;

                // Formats a sample number and replaces digits 1 to 9 with '#' to make an Excel
                // mask. With "," groups of 3 and 2 decimals, "123,456,789.00" becomes
                // "###,###,###.00". The trailing zeros keep the decimal places visible.
                nf = Regex.Replace(num.ToString("N", NFI), "[1-9]", "#");
            }
        }

        string ItemType = "";
        var invItem = app.SingleOrDefault<InventoryItem>(o.Item.Value);
        var NonInvItem = app.SingleOrDefault<NonInventoryItem>(o.Item.Value);
        var InvKit = app.SingleOrDefault<InventoryKit>(o.Item.Value);
        // Header item text is NameWithCode from whichever record type the item key resolves to.
        // Inventory item is tried first, then non-inventory item, then kit. The text is empty if
        // none match.
        ItemType = invItem?.NameWithCode ?? NonInvItem?.NameWithCode ?? InvKit?.NameWithCode ?? "";

        // These fields are shared across all loop iterations and overwritten for each row. D_10,
        // the "reference — date" text, is set per transaction, before that transaction's rows are
        // added.
        string? D_01 = "";
        decimal? D_03 = default(decimal?);
        decimal? D_04 = default(decimal?);
        decimal? D_05 = default(decimal?);
        string D_06 = "";
        string? D_09 = "";
        string D_10 = "";
        string? D_11 = "";
        string? D_12 = "";
        string D_13 = "";
        string? D_14 = "";
        decimal? D_15 = default(decimal?);
        decimal? D_16 = default(decimal?);
        decimal? D_17 = default(decimal?);
        decimal? D_18 = default(decimal?);
        string Key = "";


        // Collects one HTML table row per sheet row, and the whole collection is later joined into
        // the template.
        var bn = new List<string>();

        using var workbook = new XLWorkbook();
        var worksheet = workbook.Worksheets.Add("LanlaToWeb");

        // Tuple field letters do not match sheet column letters. B to F go to columns 2 to 6, G to
        // Q go to columns 9 to 18, and S goes to column 21. For example, sheet column O holds
        // tuple field M (D_15), and column P holds tuple field O (D_16).
        List<(string B, string C, string D, string E, string F, string G, string H, string I, string J, string K, string L, string M, string O, string P, string Q, string S)> CellValues = new();

        foreach (var x in x1_5)
        {
            // All ledger entries of this transaction. x4 keeps only those tied to a transaction
            // line, which the sales and receipt rows use.
            var x2 = x.Transaction.GetGeneralLedgerTransactions(app);
            var x4 = x2.Where(x => x.TransactionLine is not null).ToArray();

            // Whether the document's amounts include tax. It defaults to false for a transaction
            // type that no branch below handles.
            bool amountsIncludeTax = false;

            // Receipt and Payment store the opposite flag, AmountsAreTaxExclusive, so it is
            // negated. A blank reference gives D_10 a value such as " — 01/02/2024".
            if (x.Transaction is Receipt receipt)
            {
                amountsIncludeTax = !receipt.AmountsAreTaxExclusive;

                var refReceipt = receipt.Reference;
                if (string.IsNullOrWhiteSpace(refReceipt))
                    refReceipt = "";

                var receiptDate = receipt.Date.ToLocalShortDisplayString();

                D_10 = refReceipt + " — " + receiptDate;
            }

            if (x.Transaction is Payment payment)
            {
                amountsIncludeTax = !payment.AmountsAreTaxExclusive;

                var paymentRef = payment.Reference;
                if (string.IsNullOrWhiteSpace(paymentRef))
                    paymentRef = "";

                var paymentDate = payment.Date.ToLocalShortDisplayString();

                D_10 = paymentRef + " — " + paymentDate;
            }

            if (x.Transaction is PurchaseQuote pQuote)
            {
                amountsIncludeTax = pQuote.AmountsIncludeTax;

                var pQuoteRef = pQuote.Reference;
                if (string.IsNullOrWhiteSpace(pQuoteRef))
                    pQuoteRef = "";

                var pQuoteDate = pQuote.Date.ToLocalShortDisplayString();

                D_10 = pQuoteRef + " — " + pQuoteDate;
            }

            if (x.Transaction is PurchaseOrder pOrder)
            {
                amountsIncludeTax = pOrder.AmountsIncludeTax;

                var pOrderRef = pOrder.Reference;
                if (string.IsNullOrWhiteSpace(pOrderRef))
                    pOrderRef = "";

                var pOrderDate = pOrder.Date.ToLocalShortDisplayString();

                D_10 = pOrderRef + " — " + pOrderDate;
            }

            // Purchase invoices, debit notes, sales quotes, sales invoices and credit notes take
            // their date from IssueDate rather than Date.
            if (x.Transaction is PurchaseInvoice pInvoice)
            {
                amountsIncludeTax = pInvoice.AmountsIncludeTax;

                var pInvoiceRef = pInvoice.Reference;
                if (string.IsNullOrWhiteSpace(pInvoiceRef))
                    pInvoiceRef = "";

                var pInvoiceDate = pInvoice.IssueDate.ToLocalShortDisplayString();

                D_10 = pInvoiceRef + " — " + pInvoiceDate;
            }

            if (x.Transaction is DebitNote dnote)
            {
                amountsIncludeTax = dnote.AmountsIncludeTax;

                var dNoteRef = dnote.Reference;
                if (string.IsNullOrWhiteSpace(dNoteRef))
                    dNoteRef = "";

                var dNoteDate = dnote.IssueDate.ToLocalShortDisplayString();

                D_10 = dNoteRef + " — " + dNoteDate;
            }

            if (x.Transaction is SalesQuote sQuote)
            {
                amountsIncludeTax = sQuote.AmountsIncludeTax;

                var sQuoteRef = sQuote.Reference;
                if (string.IsNullOrWhiteSpace(sQuoteRef))
                    sQuoteRef = "";

                var sQuoteDate = sQuote.IssueDate.ToLocalShortDisplayString();

                D_10 = sQuoteRef + " — " + sQuoteDate;
            }

            if (x.Transaction is SalesOrder sOrder)
            {
                amountsIncludeTax = sOrder.AmountsIncludeTax;

                var sOrderRef = sOrder.Reference;
                if (string.IsNullOrWhiteSpace(sOrderRef))
                    sOrderRef = "";

                var sOrderDate = sOrder.Date.ToLocalShortDisplayString();

                D_10 = sOrderRef + " — " + sOrderDate;
            }

            if (x.Transaction is SalesInvoice sInvoice)
            {
                amountsIncludeTax = sInvoice.AmountsIncludeTax;

                var sInvoiceRef = sInvoice.Reference;
                if (string.IsNullOrWhiteSpace(sInvoiceRef))
                    sInvoiceRef = "";

                var sInvoiceDate = sInvoice.IssueDate.ToLocalShortDisplayString();

                D_10 = sInvoiceRef + " — " + sInvoiceDate;
            }

            if (x.Transaction is CreditNote cNote)
            {
                amountsIncludeTax = cNote.AmountsIncludeTax;

                var cNoteRef = cNote.Reference;
                if (string.IsNullOrWhiteSpace(cNoteRef))
                    cNoteRef = "";

                var cNoteDate = cNote.IssueDate.ToLocalShortDisplayString();

                D_10 = cNoteRef + " — " + cNoteDate;
            }

            if (x.Transaction is ExpenseClaim expClaim)
            {
                amountsIncludeTax = expClaim.AmountsIncludeTax;

                var expClaimRef = expClaim.Reference;
                if (string.IsNullOrWhiteSpace(expClaimRef))
                    expClaimRef = "";

                var expClaimDate = expClaim.Date.ToLocalShortDisplayString();

                D_10 = expClaimRef + " — " + expClaimDate;
            }

            // Journal entries and production orders have no tax-inclusive flag here, so amounts
            // are treated as including tax.
            if (x.Transaction is JournalEntry jEntry)
            {
                amountsIncludeTax = true;

                var jEntryRef = jEntry.Reference;
                if (string.IsNullOrWhiteSpace(jEntryRef))
                    jEntryRef = "";

                var jEntryDate = jEntry.Date.ToLocalShortDisplayString();

                D_10 = jEntryRef + " — " + jEntryDate;
            }

            if (x.Transaction is ProductionOrder pOrder2)
            {
                amountsIncludeTax = true;

                var pOrder2Ref = pOrder2.Reference;
                if (string.IsNullOrWhiteSpace(pOrder2Ref))
                    pOrder2Ref = "";

                var pOrder2Date = pOrder2.Date.ToLocalShortDisplayString();

                D_10 = pOrder2Ref + " — " + pOrder2Date;
            }

            // Journal rows are built only when the transaction's line entries sum to exactly zero.
            if (x.Transaction is JournalEntry)
            {
                if (x.Transaction.GetGeneralLedgerTransactions(ApplicationData.Get(FileID))
                    .Where(x => x.TransactionLine is not null)
                    .Sum(x => x.TransactionAmount) == 0m)
                {
                    var jEntryIA = ApplicationData.Get(FileID)
                                                .SingleOrDefault<JournalEntry>(x.Transaction.Key);

                    var Ax1_5 = x.Transaction.GetGeneralLedgerTransactions(app);

                    // Only credit-side line entries become rows on this path.
                    var Ax3_5 = Ax1_5.Where(x => x.TransactionLine is not null
                            && x.Credit.HasValue).ToArray();

                    // Rate of the first tax entry. A missing entry or missing tax code yields a
                    // null decimal, whose ToString is "", which fails the check below.
                    var rate_IA = Ax1_5.Where(x => x.IsTaxTransaction)
                                    .Select(x => x.TaxCode?.Rate).FirstOrDefault().ToString();

                    // Requires the journal to be marked NotForTax and some tax entry to carry a
                    // rate. Otherwise this journal adds no rows.
                    if (jEntryIA.ForTaxPurposesThisIs == TaxTransactionType.NotForTax
                        && !string.IsNullOrWhiteSpace(rate_IA))
                    {
                        // One row per transaction line. All credit entries sharing that line are
                        // combined.
                        foreach (var x6 in Ax3_5.GroupBy(x => x.TransactionLine))
                        {
                            var itemIAd = app.SingleOrDefault<InventoryItem>(o.Item.Value);
                            var itemIAd2 = app.SingleOrDefault<NonInventoryItem>(o.Item.Value);

                            // D_01 and D_13 both hold the latest entry date in the group.
                            D_01 = x6.Max(x => x.Date).ToLocalShortDisplayString();
                            D_03 = 0m;
                            D_04 = 0m;
                            D_05 = 0m;
                            D_06 = "0";
                            // Customer code and name from the first entry, falling back to the
                            // entry's Contact when there is no customer.
                            D_09 = x6.Select(x => x.Customer?.GetCodeAndName() ?? x?.Contact).FirstOrDefault();

                            D_11 = x6.Select(x => x.Customer?.BillingAddress).FirstOrDefault();

                            // Value of the customer custom field under the fixed key, from the
                            // first entry whose customer has it. It is null when none do.
                            D_12 = x6.Where(x => x.Customer?.CustomFields is not null
                                                && x.Customer.CustomFields.ContainsKey(Guid.Parse("5730592d-e968-45c8-91d8-ff2b31738fc2")))
                                     .Select(x => x.Customer.CustomFields[Guid.Parse("5730592d-e968-45c8-91d8-ff2b31738fc2")])
                                     .FirstOrDefault();

                            // Blank or null text fields become "", so the tuple and the sheet get
                            // empty strings.
                            if (string.IsNullOrWhiteSpace(D_09))
                                D_09 = "";

                            if (string.IsNullOrWhiteSpace(D_11))
                                D_11 = "";

                            if (string.IsNullOrWhiteSpace(D_12))
                                D_12 = "";

                            if (string.IsNullOrWhiteSpace(D_10))
                                D_10 = "";

                            D_13 = x6.Max(x => x.Date).ToLocalShortDisplayString();

                            foreach (var item in x6)
                            {
                                D_14 = x6.Key.GetDescriptionOrNull(x.Transaction);
                            }

                            // The line's quantity, or 0 when the line has none.
                            if (x6.Key.GetQty(x.Transaction) is not null)
                                D_15 = x6.Key.GetQty(x.Transaction);

                            if (x6.Key.GetQty(x.Transaction) is null)
                                D_15 = 0m;

                            // Negated sum of non-tax entries and of tax entries without a
                            // component. A combined amount of -1000 gives D_16 = 1000.
                            D_16 = x6.Where(x => !x.IsTaxTransaction
                                            || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))
                                        .Sum(x => x.TransactionAmount) * -1;

                            D_17 = 0m;

                            // taxRate and taxAmount start at zero for each row, so a row without a
                            // rated tax code adds no computed tax.
                            var itemTypeVA_IA = "";
                            decimal taxRate = 0;
                            decimal taxAmount = 0;

                            // Reads the inventory item's custom field under the fixed key. A
                            // non-numeric value becomes "0". If the field is absent, the value
                            // stays "" and D_17 stays 0.
                            if (itemIAd is not null)
                            {
                                if (itemIAd.CustomFields is not null)
                                {
                                    foreach (var cf in itemIAd.CustomFields)
                                    {
                                        if (cf.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                        {
                                            itemTypeVA_IA = cf.Value.ToString();

                                            bool IsItemTypeVA_IA = double.TryParse(itemTypeVA_IA, out double Anum);
                                            if (!IsItemTypeVA_IA)
                                            {
                                                itemTypeVA_IA = "0";
                                            }
                                        }
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(itemTypeVA_IA))
                                    itemTypeVA_IA = "";

                                if (!string.IsNullOrWhiteSpace(itemTypeVA_IA))
                                {
                                    var itemVA_IA = decimal.Parse(itemTypeVA_IA);

                                    // Each entry with a tax code replaces taxRate, so the last
                                    // coded entry's rate is used. Both branches below compute the
                                    // same figures. With D_16 = 1000, a field of 20 and a rate of
                                    // 15, D_17 = 200 and taxAmount = round(200 * 15 / 100) = 30.
                                    foreach (var item in x6)
                                    {
                                        if (item.TaxCode is not null)
                                        {
                                            var taxCodes = ApplicationData.Get(FileID)
                                                    .SingleOrDefault<TaxCode>(item.TaxCode.Key);

                                            taxRate = taxCodes.Rate;
                                        }

                                        if (!amountsIncludeTax)
                                        {
                                            D_17 = D_16 * itemVA_IA / decimals;

                                            // Only a nonzero rate produces a tax amount. Otherwise
                                            // taxAmount keeps its earlier value.
                                            if (taxRate.ToString() != "0.0" && taxRate != 0)
                                            {
                                                taxAmount = baseCurrency.Round(decimal.Parse(D_17.ToString()) * taxRate / 100);
                                            }
                                        }

                                        if (amountsIncludeTax)
                                        {
                                            D_17 = D_16 * itemVA_IA / decimals;

                                            decimal A_017 = decimal.Parse(D_17.ToString());

                                            if (taxRate.ToString() != "0.0" && taxRate != 0)
                                            {
                                                taxAmount = baseCurrency.Round(A_017 * taxRate / 100);
                                            }
                                        }
                                    }
                                }
                            }

                            // Same computation for a non-inventory item, using its own fixed-key
                            // custom field. It runs after the inventory block and overwrites D_17
                            // and taxAmount when it applies.
                            if (itemIAd2 is not null)
                            {
                                if (itemIAd2.CustomFields is not null)
                                {
                                    foreach (var cf in itemIAd2.CustomFields)
                                    {
                                        if (cf.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                        {
                                            itemTypeVA_IA = cf.Value.ToString();

                                            bool isItemTypeVA_IA = double.TryParse(itemTypeVA_IA, out double Anum);
                                            if (!isItemTypeVA_IA)
                                            {
                                                itemTypeVA_IA = "0";
                                            }
                                        }
                                    }
                                }

                                if (string.IsNullOrWhiteSpace(itemTypeVA_IA))
                                    itemTypeVA_IA = "";

                                if (!string.IsNullOrWhiteSpace(itemTypeVA_IA))
                                {
                                    var itemVA_IA = decimal.Parse(itemTypeVA_IA);

                                    foreach (var item in x6)
                                    {
                                        if (item.TaxCode is not null)
                                        {
                                            var taxCodes = ApplicationData.Get(FileID)
                                                    .SingleOrDefault<TaxCode>(item.TaxCode.Key);

                                            taxRate = taxCodes.Rate;
                                        }

                                        if (!amountsIncludeTax)
                                        {
                                            D_17 = D_16 * itemVA_IA / decimals;

                                            if (taxRate.ToString() != "0.0" && taxRate != 0)
                                            {
                                                taxAmount = baseCurrency.Round(decimal.Parse(D_17.ToString()) * taxRate / 100);
                                            }
                                        }

                                        if (amountsIncludeTax)
                                        {
                                            D_17 = D_16 * itemVA_IA / decimals;

                                            decimal A_017 = decimal.Parse(D_17.ToString());

                                            if (taxRate.ToString() != "0.0" && taxRate != 0)
                                            {
                                                taxAmount = baseCurrency.Round(A_017 * taxRate / 100);
                                            }
                                        }
                                    }
                                }
                            }

                            // Rounds D_17 to base-currency precision. A null becomes 0 first.
                            D_17 = baseCurrency.Round(D_17.GetValueOrDefault());

                            // Negated sum of TaxAmount over credit-side tax-component entries,
                            // plus the computed taxAmount. For example, -50 in component tax plus
                            // 30 gives 80.
                            D_18 = x6.Where(x => x.IsTaxTransaction
                                            && !string.IsNullOrWhiteSpace(x.TaxComponent)
                                            && x.TaxAmount is not null
                                            && x.Credit is not null)
                                    .Sum(x => x.TaxAmount.Value) * -1 + taxAmount;

                            // Type name that marks the row in column 21 and drives the first-row
                            // formula choice below.
                            Key = x.TransactionType.ToString();

                            // Numeric fields go through ToNumberString. The quantity uses plain
                            // ToString, so the quantity column holds text.
                            CellValues.Add((D_01, D_03.ToNumberString(), D_04.ToNumberString(), D_05.ToNumberString(), D_06,
                                            D_09, D_11, D_12, D_10, D_13, D_14, D_15.ToString(), D_16.ToNumberString(), D_17.ToNumberString(), D_18.ToNumberString(), Key));
                        }
                    }
                }
            }

            // A production order adds one row per transaction, not per line.
            if (x.Transaction is ProductionOrder productionOrderInt)
            {
                // Cost entries from the whole ledger's cost calculation are kept only for this
                // order, and only when its finished item is the selected item. Otherwise the array
                // is empty and the produced value is 0.
                var productionOrders = new GeneralLedger(FileID).CalculateInventoryCostOfGoodsSold()
                               .Where(x => x.Transaction == productionOrderInt
                                        && productionOrderInt.FinishedInventoryItem.HasValue
                                        && productionOrderInt.FinishedInventoryItem.Value.ToString() == o.Item.Value.ToString())
                               .ToArray();

                D_01 = productionOrderInt.Date.ToLocalShortDisplayString();
                D_03 = 0m;
                D_04 = 0m;
                // Produced quantity goes to D_05 and produced value goes to D_06. Together they
                // feed the incoming columns E and F.
                D_05 = productionOrderInt.Qty;

                // Rounded sum of BaseAmount on inventory-on-hand entries for inventory items,
                // excluding cost-of-goods-sold entries.
                decimal card3 = baseCurrency.Round(productionOrders.Where(x => x.InventoryItem is not null
                             && !x.IsCostOfGoodsSold
                             && x.GeneralLedgerAccount.IsInventoryOnHand).Sum(x => x.BaseAmount));

                D_06 = card3.ToString();
                // Customer, description and outgoing fields are blanked or zeroed, so the row only
                // adds to the balances. D_10 keeps the order's "reference — date".
                D_09 = "";
                D_11 = "";
                D_12 = "";
                D_13 = productionOrderInt.Date.ToLocalShortDisplayString();
                D_14 = "";
                D_15 = 0;
                D_16 = 0;
                D_17 = 0;
                D_18 = 0;
                Key = x.TransactionType.ToString();

                CellValues.Add((D_01, D_03.ToNumberString(), D_04.ToNumberString(), D_05.ToNumberString(), D_06,
                                D_09, D_11, D_12, D_10, D_13, D_14, D_15.ToString(), D_16.ToNumberString(), D_17.ToNumberString(), D_18.ToNumberString(), Key));
            }

            ////////// DATA FOR THE INVENTORY ITEMS \\\\\\\\\\

            if (x.Transaction is SalesInvoice || x.Transaction is Receipt)
            {
                // One row per transaction line. It groups every line entry of the sales invoice or
                // receipt.
                foreach (var x6 in x4.GroupBy(x => x.TransactionLine))
                {
                    // The item lookups depend only on the record's item, so each iteration of the
                    // loop returns the same results.
                    var itemIFound = app.SingleOrDefault<InventoryItem>(o.Item.Value);
                    var itemIFound2 = app.SingleOrDefault<NonInventoryItem>(o.Item.Value);

                    D_01 = x6.Max(x => x.Date).ToLocalShortDisplayString();
                    D_03 = 0m;
                    D_04 = 0m;
                    D_05 = 0m;
                    D_06 = "0";
                    D_09 = x6.Select(x => x.Customer?.GetCodeAndName() ?? x?.Contact).FirstOrDefault();

                    D_11 = x6.Select(x => x.Customer?.BillingAddress).FirstOrDefault();

                    D_12 = x6.Where(x => x.Customer?.CustomFields is not null
                                        && x.Customer.CustomFields.ContainsKey(Guid.Parse("5730592d-e968-45c8-91d8-ff2b31738fc2")))
                             .Select(x => x.Customer.CustomFields[Guid.Parse("5730592d-e968-45c8-91d8-ff2b31738fc2")])
                             .FirstOrDefault();

                    if (string.IsNullOrWhiteSpace(D_09))
                        D_09 = "";

                    if (string.IsNullOrWhiteSpace(D_11))
                        D_11 = "";

                    if (string.IsNullOrWhiteSpace(D_12))
                        D_12 = "";

                    if (string.IsNullOrWhiteSpace(D_10)) D_10 = "";

                    D_13 = x6.Max(x => x.Date).ToLocalShortDisplayString();

                    foreach (var x7 in x6)
                    {
                        D_14 = x6.Key.GetDescriptionOrNull(x.Transaction);
                    }

                    if (x6.Key.GetQty(x.Transaction) is not null)
                        D_15 = x6.Key.GetQty(x.Transaction);

                    if (x6.Key.GetQty(x.Transaction) is null)
                        D_15 = 0m;
                    
                    // Total invoice Amount 
                    D_16 = x6.Where(x => !x.IsTaxTransaction
                                    || (x.IsTaxTransaction && string.IsNullOrWhiteSpace(x.TaxComponent)))
                                .Sum(x => x.TransactionAmount) * -1;

                    D_17 = 0m;

                    var itemTypeV = "";
                    decimal taxRate = 0;
                    decimal taxAmount = 0;

                    // Inventory item percentage and tax, computed as in the journal path. An
                    // absent field leaves D_17 at 0. A non-numeric field gives "0" and therefore a
                    // D_17 of 0.
                    if (itemIFound is not null)
                    {
                        if (itemIFound.CustomFields is not null)
                        {
                            foreach (var cf in itemIFound.CustomFields)
                            {
                                if (cf.Key.ToString() == "86bb8708-45e4-4ae0-bc8e-e9fd216d73ca")
                                {
                                    itemTypeV = cf.Value.ToString();

                                    bool isItemTypeV = double.TryParse(itemTypeV, out double num);
                                    if (!isItemTypeV)
                                    {
                                        itemTypeV = "0";
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrWhiteSpace(itemTypeV))
                            itemTypeV = "";

                        if (!string.IsNullOrWhiteSpace(itemTypeV))
                        {
                            var itemV = decimal.Parse(itemTypeV);

                            foreach (var item in x6)
                            {
                                if (item.TaxCode is not null)
                                {
                                    var taxCodes = ApplicationData.Get(FileID)
                                            .SingleOrDefault<TaxCode>(item.TaxCode.Key);

                                    taxRate = taxCodes.Rate;
                                }

                                if (!amountsIncludeTax)
                                {
                                    D_17 = D_16 * itemV / decimals;

                                    if (taxRate.ToString() != "0.0" && taxRate != 0)
                                    {
                                        taxAmount = baseCurrency.Round(decimal.Parse(D_17.ToString()) * taxRate / 100);
                                    }
                                }

                                if (amountsIncludeTax)
                                {
                                    D_17 = D_16 * itemV / decimals;

                                    decimal D_017 = decimal.Parse(D_17.ToString());

                                    if (taxRate.ToString() != "0.0" && taxRate != 0)
                                    {
                                        taxAmount = baseCurrency.Round(D_017 * taxRate / 100);
                                    }
                                }
                            }
                        }
                    }

                    // Non-inventory item equivalent, keyed by its own custom field. It overwrites
                    // D_17 and taxAmount when it applies.
                    if (itemIFound2 is not null)
                    {
                        if (itemIFound2.CustomFields is not null)
                        {
                            foreach (var cf in itemIFound2.CustomFields)
                            {
                                if (cf.Key.ToString() == "6d977ff3-d90d-4eb6-bdc5-93c5a1b196cc")
                                {
                                    itemTypeV = cf.Value.ToString();

                                    bool isItemTypeV = double.TryParse(itemTypeV, out double num);
                                    if (!isItemTypeV)
                                    {
                                        itemTypeV = "0";
                                    }
                                }
                            }
                        }

                        if (string.IsNullOrWhiteSpace(itemTypeV))
                            itemTypeV = "";

                        if (!string.IsNullOrWhiteSpace(itemTypeV))
                        {
                            var itemV = decimal.Parse(itemTypeV);

                            foreach (var item in x6)
                            {
                                if (item.TaxCode is not null)
                                {
                                    var taxCodes = ApplicationData.Get(FileID)
                                            .SingleOrDefault<TaxCode>(item.TaxCode.Key);

                                    taxRate = taxCodes.Rate;
                                }

                                if (!amountsIncludeTax)
                                {
                                    D_17 = D_16 * itemV / decimals;

                                    if (taxRate.ToString() != "0.0" && taxRate != 0)
                                    {
                                        taxAmount = baseCurrency.Round(decimal.Parse(D_17.ToString()) * taxRate / 100);
                                    }
                                }

                                if (amountsIncludeTax)
                                {
                                    D_17 = D_16 * itemV / decimals;

                                    decimal D_017 = decimal.Parse(D_17.ToString());

                                    if (taxRate.ToString() != "0.0" && taxRate != 0)
                                    {
                                        taxAmount = baseCurrency.Round(D_017 * taxRate / 100);
                                    }
                                }
                            }
                        }
                    }

                    D_17 = baseCurrency.Round(D_17.GetValueOrDefault());

                    // Unlike the journal path, this sums TransactionAmount of every tax-component
                    // entry, with no credit filter, then negates it and adds the computed tax.
                    D_18 = x6.Where(x => x.IsTaxTransaction
                                    && !string.IsNullOrWhiteSpace(x.TaxComponent))
                             .Sum(x => x.TransactionAmount) * -1 + taxAmount;

                    Key = x.TransactionType.ToString();

                    CellValues.Add((D_01, D_03.ToNumberString(), D_04.ToNumberString(), D_05.ToNumberString(), D_06,
                                    D_09, D_11, D_12, D_10, D_13, D_14, D_15.ToString(), D_16.ToNumberString(), D_17.ToNumberString(), D_18.ToNumberString(), Key));
                }
            }

            ////////// ↑ INVENTORY ITEMS ↑ \\\\\\\\\\
        }

        // Sheet rows start at 1 with no header row. Column 1 holds the serial number, which equals
        // the row index.
        int rowCount = 1;
        foreach (var c in CellValues)
        {
            worksheet.Cell(rowCount, 1).Value = rowCount;
            worksheet.Cell(rowCount, 2).Value = c.B;
            worksheet.Cell(rowCount, 3).Value = c.C;
            worksheet.Cell(rowCount, 4).Value = c.D;
            worksheet.Cell(rowCount, 4).Style.NumberFormat.Format = nf;

            // From row 2 on, opening quantity (C) and value (D) become formulas pointing at the
            // previous row's closing balances S and T. This chains the running balance and
            // replaces the literal values written just above.
            if (rowCount > 1)
            {
                var m = rowCount - 1;
                worksheet.Cell(rowCount, 3).FormulaA1 = $"=S{m}";
                worksheet.Cell(rowCount, 4).FormulaA1 = $"=T{m}";
                worksheet.Cell(rowCount, 4).Style.NumberFormat.Format = nf;
            }

            worksheet.Cell(rowCount, 5).Value = c.E;
            // Column 6 is stored as a number so the value formulas can add it. The text in F must
            // parse as a decimal, and it is either "0" or a rounded amount.
            worksheet.Cell(rowCount, 6).Value = decimal.Parse(c.F);
            worksheet.Cell(rowCount, 6).Style.NumberFormat.Format = nf;
            // G and H are opening plus incoming, for quantity and value respectively.
            worksheet.Cell(rowCount, 7).FormulaA1 = $"=(C{rowCount}+E{rowCount})";
            worksheet.Cell(rowCount, 8).FormulaA1 = $"=(D{rowCount}+F{rowCount})";
            worksheet.Cell(rowCount, 8).Style.NumberFormat.Format = nf;
            worksheet.Cell(rowCount, 9).Value = c.G;
            worksheet.Cell(rowCount, 10).Value = c.H;
            worksheet.Cell(rowCount, 11).Value = c.I;
            worksheet.Cell(rowCount, 12).Value = c.J;
            worksheet.Cell(rowCount, 13).Value = c.K;
            worksheet.Cell(rowCount, 14).Value = c.L;
            worksheet.Cell(rowCount, 15).Value = c.M;
            worksheet.Cell(rowCount, 16).Value = c.O;
            worksheet.Cell(rowCount, 16).Style.NumberFormat.Format = nf;
            worksheet.Cell(rowCount, 17).Value = c.P;
            worksheet.Cell(rowCount, 17).Style.NumberFormat.Format = nf;
            worksheet.Cell(rowCount, 18).Value = c.Q;
            worksheet.Cell(rowCount, 18).Style.NumberFormat.Format = nf;
            // Closing balance is opening plus incoming minus outgoing. Quantity uses column O
            // (D_15) and value uses column P (D_16). For example, C=10, E=0, O=3 gives S=7, which
            // becomes the next row's C.
            worksheet.Cell(rowCount, 19).FormulaA1 = $"=C{rowCount}+E{rowCount}-O{rowCount}";
            worksheet.Cell(rowCount, 20).FormulaA1 = $"=D{rowCount}+F{rowCount}-P{rowCount}";

            // The first row has no previous balance. A production order starts from C+E and D+F.
            // Any other type starts directly from its outgoing quantity O1 and value P1.
            if (rowCount == 1)
            {
                worksheet.Cell(rowCount, 19).FormulaA1 = $"=C{rowCount}+E{rowCount}";

                if (c.S != "ProductionOrder")
                {
                    worksheet.Cell(rowCount, 19).FormulaA1 = $"O{rowCount}";
                }

                worksheet.Cell(rowCount, 20).FormulaA1 = $"=D{rowCount}+F{rowCount}";

                if (c.S != "ProductionOrder")
                {
                    worksheet.Cell(rowCount, 20).FormulaA1 = $"P{rowCount}";
                }
            }

            worksheet.Cell(rowCount, 20).Style.NumberFormat.Format = nf;
            worksheet.Cell(rowCount, 21).Value = c.S;

            rowCount++;
        }

        // The totals row sits just below the data. It sums columns C, D, G and H and repeats the
        // final running balances in S and T.
        int rowNum = worksheet.LastRowUsed().RowNumber() + 1;

        worksheet.Cell(rowNum, 3).FormulaA1 = $"=SUM(C1:C{rowNum - 1})";
        worksheet.Cell(rowNum, 4).FormulaA1 = $"=SUM(D1:D{rowNum - 1})";
        worksheet.Cell(rowNum, 4).Style.NumberFormat.Format = nf;
        worksheet.Cell(rowNum, 7).FormulaA1 = $"=SUM(G1:G{rowNum - 1})";
        worksheet.Cell(rowNum, 7).Style.NumberFormat.Format = nf;
        worksheet.Cell(rowNum, 8).FormulaA1 = $"=SUM(H1:H{rowNum - 1})";
        worksheet.Cell(rowNum, 8).Style.NumberFormat.Format = nf;
        worksheet.Cell(rowNum, 19).FormulaA1 = $"=S{rowNum - 1}";
        worksheet.Cell(rowNum, 20).FormulaA1 = $"=T{rowNum - 1}";
        worksheet.Cell(rowNum, 20).Style.NumberFormat.Format = nf;

        // Formatted text of the closing balances, shown in the HTML totals row.
        var f1 = worksheet.Cell(rowNum, 19).GetFormattedString();
        var f2 = worksheet.Cell(rowNum, 20).GetFormattedString();

        // A '#' mask prints no digit before the separator for values under 1. The first "." is
        // therefore replaced once, so ".50" becomes "0.50" and "-.5" becomes "-0.5".
        if ((f1.StartsWith(".") || f1.StartsWith("-.")))
        {
            Regex regex = new Regex(Regex.Escape("."));
            string newText = regex.Replace(f1, "0.", 1);
            f1 = newText;
        }

        if ((f2.StartsWith(".") || f2.StartsWith("-.")))
        {
            Regex regex = new Regex(Regex.Escape("."));
            string newText = regex.Replace(f2, "0.", 1);
            f2 = newText;
        }

        // The workbook is saved under a unique GUID name in a subfolder of the temp path. That
        // folder is created on first use.
        var guid = Guid.NewGuid();
        var baseDir = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet");
        if (!Directory.Exists(baseDir))
            Directory.CreateDirectory(baseDir);
        string filePath = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", $"{guid}" + ".xlsx");
        try
        {
        workbook.SaveAs(filePath);

        // Reopens the saved file and rewrites leading-dot numeric cells as zero-prefixed text with
        // the same mask.
        if (x1_5 is not null && x1_5.Any())
        {
            using var workbook1 = new XLWorkbook(filePath);

            var worksheet1 = workbook1.Worksheet(1);
            var rowUsed = worksheet1.LastRowUsed().RowNumber();
            var colUsed = worksheet1.LastColumnUsed().ColumnNumber();

            for (int ro = 1; ro <= rowUsed; ro++)
            {
                for (int co = 1; co <= colUsed; co++)
                {
                    // Uses the formatted text of each cell. Formula cells give their computed
                    // value.
                    var value = worksheet1.Cell(ro, co).GetFormattedString();

                    bool isNumeric = double.TryParse(value, out double number);
                    if ((value.StartsWith(".") || value.StartsWith("-.")) && isNumeric)
                    {
                        Regex regex = new Regex(Regex.Escape("."));
                        string newText = regex.Replace(value, "0.", 1);

                        // Skips the totals row and columns 3, 5, 7, 15 and 19, so those cells keep
                        // their original content.
                        if (worksheet1.LastRowUsed().RowNumber() != ro
                            && co != 3
                            && co != 5
                            && co != 7
                            && co != 15
                            && co != 19)
                        {
                            worksheet1.Cell(ro, co).Value = newText;
                            worksheet1.Cell(ro, co).Style.NumberFormat.Format = nf;
                        }
                    }
                }
            }

            // Saves the patched cells so the next reload reads them.
            workbook1.SaveAs(filePath);
        }

        using XLWorkbook workbook2 = new XLWorkbook(filePath);

        var worksheet2 = workbook2.Worksheet(1);
        // All rows from 1 to the totals row hold content with no gaps, so the count equals the
        // last row number.
        var rowUsed2 = worksheet2.RowsUsed(XLCellsUsedOptions.AllContents).Count();
        var colUsed2 = worksheet2.LastColumnUsed().ColumnNumber();

        for (int ro = 1; ro <= rowUsed2; ro++)
        {
            // Each data row becomes a table row of 21 HTML-encoded formatted cells. Columns 9 to
            // 13 are left-aligned.
            if (worksheet2.LastRowUsed().RowNumber() != ro)
            {
                var h2 = "<tr>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 1).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 2).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 3).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 4).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 5).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 6).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 7).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 8).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 9).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 10).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 11).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 12).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\" style=\"text-align: left;\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 13).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 14).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 15).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 16).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 17).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 18).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 19).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 20).GetFormattedString())}</td>"
                       + $" <td class=\"tg-0lax\">{System.Net.WebUtility.HtmlEncode(worksheet2.Cell(ro, 21).GetFormattedString())}</td>"
                       + " </tr>";

                bn.Add(h2);
            }

            // The last row becomes the totals row. It shows only the two closing balances computed
            // earlier.
            if (worksheet2.LastRowUsed().RowNumber() == ro)
            {
                var h2 = "<tr>"
                       + $" <td class=\"tg-6ic8\" colspan=\"2\">Total :</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{""}</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{""}</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\">{""}</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(f1)}</td>"
                       + $" <td class=\"tg-fymr\" style=\"text-align: end;\">{System.Net.WebUtility.HtmlEncode(f2)}</td>"
                       + $" <td class=\"tg-fymr\"></td>"
                       + " </tr>";

                bn.Add(h2);
            }
        }

        }
        finally
        {
            // The temporary workbook is removed once its contents are in the HTML rows.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }
        }

        string app1 = "";
        // The template is loaded from a Data folder beside the application. When it is missing,
        // only the print script is written.
        string app2 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "Mushak_6.2.html");
        if (File.Exists(app2))
        {
            string file = File.ReadAllText(app2);
            // Placeholders 0 to 4 receive the business name, address, the custom-field value, the
            // item text and the joined rows. Literal braces in the template must be doubled, or
            // string.Format throws.
            app1 = string.Format(file,
                System.Net.WebUtility.HtmlEncode(DName), System.Net.WebUtility.HtmlEncode(Dadd), System.Net.WebUtility.HtmlEncode(DbinNumber),
                System.Net.WebUtility.HtmlEncode(ItemType), string.Join("", bn));
            // Removes every script element from the filled template. The lazy match stops each
            // removal at the nearest closing tag.
            Regex scriptTagRegex = new Regex("<script[^>]*>[\\s\\S]*?</script>");
            app1 = scriptTagRegex.Replace(app1, "");
        }

        // The script replaces any table-cell button captioned with either of two print labels by a
        // button that calls printDivMushak. That function joins the inner HTML of every
        // htmlTemplateMushak_6_2 element with page breaks, prints it in a pop-up window and closes
        // the window.
        using (var x5 = Div(id: "mushakPrint", style: "padding: 30px;width: 0px;"))
        {
            Write(app1);
            Write("<script type=\"text/javascript\">"
                + "Array.from(document.querySelectorAll('td button')).forEach((element, index) => { "
                + "if (element.innerText == 'Print' || element.innerText == 'মুদ্রণ') { "
                + "element.parentElement.insertAdjacentHTML('beforeend', '<button class=\"btn btn-default btn-sm\" style=\"font-weight: bold; margin-right: 5px\" onclick=\"printDivMushak()\">" + Strings.PrintMushak + "</button>'); "
                + "element.remove() } }); "
                + "/* print */ "
                + "function printDivMushak() { "
                + "var printContents = ''; "
                + "Array.from(document.querySelectorAll('.htmlTemplateMushak_6_2')).forEach((element, index) => { "
                + "printContents += element.innerHTML + '<p style=\"page-break-after:always;\"></p>'; }); "
                + "var winPrint = window.open('', '', 'left=0,top=0,width=800,height=600,toolbar=0,scrollbars=0,status=0'); "
                + "winPrint.document.write(printContents); "
                + "winPrint.document.close(); "
                + "winPrint.focus(); "
                + "winPrint.print(); "
                + "winPrint.close(); }"
                + "</script>");
        }
    }
}
