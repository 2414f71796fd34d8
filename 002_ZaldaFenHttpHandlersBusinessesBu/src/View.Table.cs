using System;
using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract partial class View
{
    /// <summary>
    /// The table of a document's lines as it posts them: each line's description (its item, else its
    /// account, and its own description), the quantity and unit price where the lines have them, the
    /// tax and the amount; below, the subtotal and the tax of each tax code when amounts exclude tax,
    /// and the total. includeImage, includeDueDate and includeExpiryDate show nothing on documents
    /// whose lines have no images, due or expiry dates.
    /// </summary>
    internal static ViewData.Table GetTable(string FileID, TwoAccountsWebdotNet.Model.Object o, bool includeTax = false, bool includeLineTotalAmount = true,
        bool includeImage = false, bool includeLineNumber = false, bool includeDueDate = false, bool includeExpiryDate = false) =>
        GetLinesTable(FileID, (Transaction)o, includeTax, includeLineTotalAmount, includeLineNumber, true);

    /// <summary>The table of a receipt's lines; showLineDescription adds the lines' own descriptions.</summary>
    internal static ViewData.Table GetTable(string FileID, Receipt o, bool showTaxAmountColumn, bool showLineDescription, bool showImage, bool showLineNumber, bool showDueDate) =>
        GetLinesTable(FileID, o, showTaxAmountColumn, true, showLineNumber, showLineDescription);

    /// <summary>The table of an expense claim's lines; showQtyAmounts shows each line's amount. Claims have no outstanding amounts, barcodes or units.</summary>
    internal static ViewData.Table GetTable(string FileID, ExpenseClaim o, bool showTaxAmountColumn, bool showQtyAmounts, bool showAmounts, bool showOutstanding, bool showBarcode, bool showUnits) =>
        GetLinesTable(FileID, o, showTaxAmountColumn, showQtyAmounts, false, true);

    /// <summary>The table of an amortization entry's lines: each intangible asset and what is amortized of it, and their total.</summary>
    internal static ViewData.Table GetTable(string FileID, AmortizationEntry o)
    {
        var (database, lines) = (ApplicationData.Get(FileID), (o.Lines ?? []).Where(x => x != null).ToArray());
        var currency = TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(FileID).Get();
        var table = new ViewData.Table { columns = { new() { label = Strings.Description }, new() { label = Strings.Amount, align = "right", nowrap = true, total = true, currency = currency } } };
        foreach (var line in lines)
            table.rows.Add(new() { cells = { new() { text = database.SingleOrDefault<IntangibleAsset>(line.IntangibleAsset)?.GetCodeAndName() }, new() { text = line.Amount.ToCurrencyString(currency), value = line.Amount } } });
        table.totals.Add(new() { label = Strings.Total, number = lines.Sum(x => x.Amount), text = lines.Sum(x => x.Amount).ToCurrencyString(currency), inherit_string = true });
        return table;
    }

    static ViewData.Table GetLinesTable(string fileId, Transaction o, bool tax, bool amounts, bool lineNumbers, bool lineDescriptions)
    {
        var database = ApplicationData.Get(fileId);
        var ledger = o.GetGeneralLedgerTransactions(database).Where(x => !x.IsCostOfGoodsSold).ToArray();
        var balancing = ledger.FirstOrDefault(x => x.IsBalancing);
        // The lines show as the document reads: a receipt's credits, a payment's debits, positive.
        var sign = balancing == null || balancing.TransactionAmount > 0 ? -1 : 1;
        var currency = balancing?.TransactionCurrency ?? TwoAccountsWebdotNet.Query.Currencies.GetCurrencyProvider(fileId).Get();
        var includesTax = o.GetType().GetField("AmountsIncludeTax")?.GetValue(o) is true || o.GetType().GetField("AmountsAreTaxExclusive")?.GetValue(o) is false;
        var lines = ledger.Where(x => x.TransactionLine != null && !x.IsTaxTransaction).ToArray();
        var withQty = lines.Any(x => x.Qty.HasValue);
        var withUnitPrice = lines.Any(x => x.TransactionLine.GetUnitPrice(o).HasValue);
        var table = new ViewData.Table();
        void Column(string label, string align = "left", bool total = false) =>
            table.columns.Add(new ViewData.Column { label = label, align = align, nowrap = align != "left", total = total, currency = total ? currency : null });
        if (lineNumbers) Column("#", "center");
        Column(Strings.Description);
        if (withQty) Column(Strings.Qty, "center");
        if (withUnitPrice) Column(Strings.UnitPrice, "right");
        if (tax) Column(Strings.TaxAmount, "right", true);
        if (amounts) Column(Strings.Amount, "right", true);
        var number = 0;
        foreach (var line in lines)
        {
            var taxAmount = sign * (line.TaxAmount ?? 0);
            var amount = sign * line.TransactionAmount + (includesTax ? taxAmount : 0);
            var row = new ViewData.Row();
            var description = line.Item?.GetNameWithCode() ?? (line.TransactionLine.GetDescriptionOrNull(o) == null ? line.Account : null);
            if (lineDescriptions || description == null)
                description = string.Join("\n", new[] { description, line.TransactionLine.GetDescriptionOrNull(o) }.Where(x => x != null));
            if (lineNumbers) row.cells.Add(new ViewData.Cell { text = (++number).ToString(), value = number });
            row.cells.Add(new ViewData.Cell { text = description });
            if (withQty) row.cells.Add(new ViewData.Cell { text = (sign * line.Qty)?.ToNumberString(), value = sign * line.Qty });
            if (withUnitPrice) row.cells.Add(new ViewData.Cell { text = line.TransactionLine.GetUnitPrice(o)?.ToCurrencyString(currency), value = line.TransactionLine.GetUnitPrice(o) });
            if (tax) row.cells.Add(new ViewData.Cell { text = line.TaxAmount.HasValue ? taxAmount.ToCurrencyString(currency) : null, value = taxAmount });
            if (amounts) row.cells.Add(new ViewData.Cell { text = amount.ToCurrencyString(currency), value = amount });
            table.rows.Add(row);
        }
        var taxes = ledger.Where(x => x.IsTaxTransaction).GroupBy(x => x.TaxCode?.Name ?? x.Account).Select(x => (Label: x.Key, Amount: sign * x.Sum(y => y.TransactionAmount))).Where(x => x.Amount != 0).ToArray();
        void Total(string label, decimal value, bool bold = false) =>
            table.totals.Add(new ViewData.Total { label = label, number = value, text = value.ToCurrencyString(currency), inherit_string = bold });
        if (taxes.Length > 0 && !includesTax)
            Total(Strings.Subtotal, sign * lines.Sum(x => x.TransactionAmount));
        foreach (var (label, amount) in taxes)
            Total(label, amount);
        Total(Strings.Total, balancing == null ? sign * lines.Sum(x => x.TransactionAmount) : -sign * balancing.TransactionAmount, true);
        return table;
    }
}
