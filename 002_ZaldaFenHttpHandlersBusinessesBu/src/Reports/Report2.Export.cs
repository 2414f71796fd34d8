using ClosedXML.Excel;
using System.IO;
using System.Threading.Tasks;
using ZaldaFen.Extensions;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Reports;

/// <summary>What the report page calls beside its own rows: the print and e-mail buttons, and the export of its table to a spreadsheet.</summary>
internal abstract partial class Report2
{
    /// <summary>The page's print, PDF and e-mail buttons (BusinessTemplateExtensions), as the report calls them.</summary>
    protected void PrintEmailButtons(string emailSubject, string subject, string recipient = null, string body = null, Guid key = default) =>
        BusinessTemplateExtensions.PrintEmailButtons(this, emailSubject, subject, recipient, body, key);

    /// <summary>The Export button: posts back to the report, which answers with its table as an .xlsx file.</summary>
    void ExportButton()
    {
        using (Form(ToUrl(), @class: "inline"))
            InputSubmit(null, "btn btn-default btn-sm", "font-weight: bold; margin-right: 5px", null, null, TwoAccountsWebdotNet.Globalization.Strings.Export);
    }

    /// <summary>
    /// The report's rows in a worksheet as the page shows them: titles, the column names, each group's
    /// header, its rows indented and its total, and the total rows (of the rows above them), the
    /// values as numbers, those under a group of what is less turned round as the page shows them.
    /// </summary>
    protected override async Task InnerPost()
    {
        var vm = GetViewModel();
        if (vm == null) { Response.Redirect(ToUrl()); return; }
        vm.Cleanup();
        var columns = vm.Columns.SelectMany(x => x.GetColumns()).ToArray();
        using var workbook = new XLWorkbook();
        var sheet = workbook.AddWorksheet("Report");
        var r = 1;
        foreach (var title in new[] { vm.Title.IfEmptyReplaceWith(Name), vm.Subtitle, vm.Subtitle2 }.Where(x => !string.IsNullOrWhiteSpace(x)))
            sheet.Cell(r++, 1).Value = title;
        r++;
        for (var i = 0; i < columns.Length; i++)
            sheet.Cell(r, i + 2).Value = columns[i].Name;
        var totals = new decimal?[columns.Length];
        void line(string name, int level) => sheet.Cell(++r, 1).Value = new string(' ', level * 4) + name;
        // A total leaves empty the columns that hide their totals; a zero is 0 (a negative decimal zero would be -0).
        void cells(IEnumerable<Cell> values, bool less, bool total)
        {
            foreach (var (cell, i) in values.Take(columns.Length).Select((x, i) => (x, i)))
                if (!string.IsNullOrEmpty(cell.TextValue)) sheet.Cell(r, i + 2).Value = cell.TextValue;
                else if (cell.Value != null && !(total && columns[i].HideTotals)) sheet.Cell(r, i + 2).Value = cell.Value.Value == 0 ? 0 : less ? -cell.Value.Value : cell.Value.Value;
        }
        void write(BaseRow row, int level, bool less)
        {
            if (row is SimpleRow simple) { line(row.Name, level); cells(simple.Cells, less, false); return; }
            if (row is TotalRow) { line(row.Name, level); cells(totals.Select(x => new Cell { Value = x }), false, true); return; }
            var group = (GroupRow)row;
            if (group.Collapse) { line(group.GetHeader(), level); cells(group.GetCells(), less, true); return; }
            if (!string.IsNullOrWhiteSpace(group.Name)) line(group.GetHeader(), level++);
            less |= group.IsLess;
            foreach (var child in group.Rows) write(child, level, less);
            if (!columns.All(x => x.HideTotals) && !group.HideGroupTotals && (group.Rows.Count > 1 || group.MakeTotalStandOut))
            {
                line(group.CustomTotalText.IfEmptyReplaceWith(TwoAccountsWebdotNet.Globalization.Strings.Total + " — " + group.Name), level);
                cells(group.GetCells(), less, true);
            }
        }
        foreach (var row in vm.Rows)
        {
            write(row, 0, row is GroupRow { IsLess: true });
            if (row is TotalRow) continue;
            var values = row.GetCells();
            for (var i = 0; i < values.Length && i < totals.Length; i++)
                if (values[i].Value != null) totals[i] = (totals[i] ?? 0) + values[i].Value;
        }
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        Response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(vm.Title.IfEmptyReplaceWith(Name) + ".xlsx");
        await Response.Body.WriteAsync(stream.ToArray());
    }
}
