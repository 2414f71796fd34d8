using ProtoBuf;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportOptimizations;

/// <summary>Answers a form's posted text (content) as a file to download, named filename.</summary>
[ProtoContract]
sealed class DownloadContent : HttpHandler
{
    public override async Task Post()
    {
        var form = await Request.ReadFormAsync();
        var name = System.IO.Path.GetFileName(form["filename"].ToString());
        if (string.IsNullOrWhiteSpace(name)) name = "export.csv";
        Response.ContentType = name.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) ? "text/csv; charset=utf-8" : "application/octet-stream";
        Response.Headers["Content-Disposition"] = "attachment; filename*=UTF-8''" + Uri.EscapeDataString(name);
        Write(form["content"].ToString());
    }

    /// <summary>
    /// The Export button of a report page: the rows of its #printable-content table as CSV, posted
    /// here in a form made on the click (so no field of the page's own forms is named alike).
    /// </summary>
    internal static void ExportButton(BusinessTemplate page, string filename)
    {
        var script = "javascript:(function () { var f = document.createElement('form'); f.method = 'POST'; f.action = '" + new DownloadContent().ToUrl() + "'; "
            + "var add = function (n, v) { var e = document.createElement('textarea'); e.name = n; e.value = v; f.appendChild(e); }; "
            + "add('filename', " + System.Text.Json.JsonSerializer.Serialize(filename) + "); "
            + "add('content', Array.from(document.querySelectorAll('#printable-content tr')).map(function (tr) { return Array.from(tr.children).map(function (c) { return '\"' + c.innerText.trim().replace(/\"/g, '\"\"') + '\"'; }).join(','); }).join('\\r\\n')); "
            + "f.style.display = 'none'; document.body.appendChild(f); f.submit(); f.remove(); })()";
        using (page.A(script, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
            page.Write(Strings.Export);
    }
}
