using System.Linq;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

internal abstract partial class View
{
    /// <summary>The totals below a document's lines (a quote that hides its total has none).</summary>
    public sealed class Totals : System.Collections.Generic.List<ViewData.Total>;

    /// <summary>The table of a credit note's lines, as an invoice's: showDispatched shows each line's amount. Credit notes' lines have no images.</summary>
    internal static ViewData.Table GetTable(string FileID, CreditNote o, bool showTaxAmountColumn, bool showDispatched, bool showImage, bool showLineNumber, bool showItemToUseInstead, bool showDiscount) =>
        GetLinesTable(FileID, o, showTaxAmountColumn, showDispatched, showLineNumber, true);

    /// <summary>
    /// The table of a delivery note's lines: what is delivered and how many, with no amounts (a
    /// delivery note has none, whatever the other flags ask).
    /// </summary>
    internal static ViewData.Table GetTable(string FileID, DeliveryNote o, bool showTaxAmountColumn, bool showAmounts, bool showImage, bool showLineNumber, bool showItemToUseInstead, bool showDiscount) =>
        GetQtyTable(FileID, (o.Lines ?? []).Where(x => x != null).Select(x => (x.Item, x.LineDescription, x.Qty)), showLineNumber);

    /// <summary>The table of a goods receipt's lines, as a delivery note's: what is received and how many.</summary>
    internal static ViewData.Table GetTable(string FileID, GoodsReceipt o, bool showTaxAmountColumn, bool showAmounts, bool showImage, bool showLineNumber, bool showItemToUseInstead, bool showDiscount) =>
        GetQtyTable(FileID, (o.Lines ?? []).Where(x => x != null).Select(x => (x.Item, x.LineDescription, x.Qty)), showLineNumber);

    static ViewData.Table GetQtyTable(string FileID, IEnumerable<(Guid? Item, string LineDescription, decimal? Qty)> lines, bool showLineNumber)
    {
        var database = ApplicationData.Get(FileID);
        var table = new ViewData.Table();
        if (showLineNumber) table.columns.Add(new ViewData.Column { label = "#", align = "center", nowrap = true });
        table.columns.Add(new ViewData.Column { label = Strings.Description });
        table.columns.Add(new ViewData.Column { label = Strings.Qty, align = "center", nowrap = true, total = true });
        var number = 0;
        foreach (var line in lines)
        {
            var row = new ViewData.Row();
            var item = database.SingleOrDefault<NamedObject>(line.Item)?.GetCodeAndName();
            if (showLineNumber) row.cells.Add(new ViewData.Cell { text = (++number).ToString(), value = number });
            row.cells.Add(new ViewData.Cell { text = string.Join("\n", new[] { item, line.LineDescription }.Where(x => !string.IsNullOrWhiteSpace(x))) });
            row.cells.Add(new ViewData.Cell { text = line.Qty?.ToNumberString(), value = line.Qty });
            table.rows.Add(row);
        }
        return table;
    }
}
