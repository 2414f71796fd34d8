/*
 * Streams a PDF from disk as a download. It sends either the file named by Key under a temp folder
 * or BatchPdfPath when that is set. After sending, it removes the BatchPdfTmpPath directory and,
 * outside the desktop edition, deletes the sent file. Any exception is reported to Sentry.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using HtmlAgilityPack;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using PdfSharp.Drawing;
using PdfSharp.Fonts;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ProtoBuf;
using Sentry;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

[ProtoContract]
public sealed class DownloadPdf : HttpHandler
{
    [ProtoMember(1)]
    public string Name;

    [ProtoMember(2)] public Guid Key;
    [ProtoMember(3)] public string BatchPdfPath;
    [ProtoMember(4)] public string BatchPdfTmpPath;

    public override async Task Get()
    {
        try
        {
            var path = Path.Combine(Path.GetTempPath(), "LanlaToWebdotNet", Key + ".pdf");

            Response.ContentType = "application/pdf";

            // Slashes in Name become underscores and the result is percent-encoded for the
            // filename* form, so "A/B" is sent as "A_B.pdf".
            if (!string.IsNullOrWhiteSpace(Name))
                Response.Headers["Content-Disposition"] =
                    "attachment; filename*=UTF-8''" + Uri.EscapeDataString(Name.Replace('/', '_') + ".pdf");
            else
                Response.Headers["Content-Disposition"] =
                    "attachment; filename*=UTF-8''" + Key + ".pdf";

            if (!string.IsNullOrWhiteSpace(BatchPdfPath))
                path = BatchPdfPath;

            using (var fs = File.OpenRead(path))
            {
                await fs.CopyToAsync(Response.Body);
            }

            if (!string.IsNullOrWhiteSpace(BatchPdfTmpPath) && Directory.Exists(BatchPdfTmpPath))
                Directory.Delete(BatchPdfTmpPath, true);

            // Path may be BatchPdfPath at this point, so a batch file is deleted as well.
            if (!Edition.IsDesktop)
                File.Delete(path);
        }
        catch (Exception ex)
        {
            SentrySdk.CaptureException(ex);

            // Once bytes have been sent the status code can no longer change, so the connection is
            // aborted and the client sees a truncated download.
            if (!Response.HasStarted)
                Response.StatusCode = StatusCodes.Status500InternalServerError;
            else
                Response.HttpContext.Abort();
        }
    }
}
