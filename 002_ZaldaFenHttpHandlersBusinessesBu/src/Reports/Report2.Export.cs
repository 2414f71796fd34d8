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

    /// <summary>The report's rows in a worksheet as the page shows them: titles, the column names, each group's header and its rows indented, the values as numbers.</summary>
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
        void write(BaseRow row, int level)
        {
            r++;
            sheet.Cell(r, 1).Value = new string(' ', level * 4) + (row is GroupRow g ? g.GetHeader() : row.Name);
            if (row is GroupRow group) { foreach (var child in group.Rows) write(child, level + 1); return; }
            if (row is not SimpleRow simple) return;
            for (var i = 0; i < columns.Length && i < simple.Cells.Count(); i++)
            {
                var cell = simple.Cells.ElementAt(i);
                if (!string.IsNullOrEmpty(cell.TextValue)) sheet.Cell(r, i + 2).Value = cell.TextValue;
                else if (cell.Value != null) sheet.Cell(r, i + 2).Value = cell.Value.Value;
            }
        }
        foreach (var row in vm.Rows) write(row, 0);
        using var stream = new MemoryStream();
        workbook.SaveAs(stream);
        Response.ContentType = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        Response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(vm.Title.IfEmptyReplaceWith(Name) + ".xlsx");
        await Response.Body.WriteAsync(stream.ToArray());
    }
}
