/*
 * Converts posted HTML into a PDF and writes back a download URL. Post reads the form fields and
 * wraps the HTML in a fixed page template. It rewrites the markup with HtmlAgilityPack (borders,
 * links, negative-amount colours, image sources, font stylesheet), saves it to a temporary file
 * and runs wkhtmltopdf on it. In batch mode each contentPdf div is saved as its own HTML file, the
 * files are converted in groups from GetBatches, and MergePdfFiles joins the partial PDFs with
 * PdfSharp. The DownloadPdf URL that is written back carries the GUID key and Name, and in batch
 * mode also the merged file path and its folder.
 */
using System.Diagnostics;
using System.Net;
using HtmlAgilityPack;
using Microsoft.Extensions.Primitives;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using ProtoBuf;
using TwoAccountsWebdotNet;
using ZaldaFen.HttpHandlers.Businesses.Business.Settings;

namespace ZaldaFen.HttpHandlers.Businesses.Business;
[ProtoContract()]
sealed class Pdf : BusinessHandler
{
    /// <summary>
    /// The only member tagged for protobuf serialization; Post passes it unchanged into the
    /// DownloadPdf link.
    /// </summary>
    [ProtoMember(1)]
    public string Name;

    /// <summary>
    /// Each form field has a default when absent: Html empty, negetiveAmountRed "false", PaperSize
    /// "A4", PaperOrientation "Portrait". Values are StringValues, so a field posted twice turns
    /// into one comma-joined string.
    /// </summary>
    public override async Task Post()
    {
        var Requestdata = await Request.ReadFormAsync();
        var Html = string.Empty;
        if (Requestdata.ContainsKey("Html"))
        {
            var val = Requestdata["Html"];
            Html = val.ToString();
        }

        var negativeAmountRed = "false";
        if (Requestdata.ContainsKey("negetiveAmountRed"))
        {
            var val = Requestdata["negetiveAmountRed"];
            negativeAmountRed = val.ToString();
        }
        var PaperSize = "A4";
        if (Requestdata.ContainsKey("PaperSize"))
        {
            var val = Requestdata["PaperSize"];
            PaperSize = val.ToString();
        }
        // PaperSize is placed unquoted into the wkhtmltopdf argument string, so only letters and
        // digits are kept; "A4 --x" contains a space and falls back to "A4".
        if (!System.Text.RegularExpressions.Regex.IsMatch(PaperSize, "^[A-Za-z0-9]+$"))
            PaperSize = "A4";
        var PaperOrientation = "Portrait";
        if (Requestdata.ContainsKey("PaperOrientation"))
        {
            var val = Requestdata["PaperOrientation"];
            PaperOrientation = val.ToString();
        }
        // Letters only, e.g. "Landscape" passes, while "Land-scape" or an empty value becomes
        // "Portrait".
        if (!System.Text.RegularExpressions.Regex.IsMatch(PaperOrientation, "^[A-Za-z]+$"))
            PaperOrientation = "Portrait";
        //Renew Logo
        var UploadedLogo = ApplicationData.Get(FileID).GetImage(ApplicationData.Get(FileID).Single<Model.BusinessDetails>().Key);
        if (UploadedLogo != null)
        {
            var logoUrl = ApplicationData.GetImageDataUrl(FileID, ApplicationData.Get(FileID).Single<Model.BusinessDetails>().Key);
            if (!string.IsNullOrWhiteSpace(logoUrl))
            {
                var businessLogo = new ZaldaFen.HttpHandlers.Businesses.Business.Settings.BusinessDetails.BusinessLogoView{FileID=FileID,Timestamp=UploadedLogo.Value};
                var oldImageUrl = businessLogo.ToUrl().Replace("&", "&amp;");
                Html = Html.Replace(oldImageUrl, logoUrl);
            }
        }
        //Renew Logo
        var PdfSettings = ApplicationData.Get(FileID).Single<Model.PDFsettings>();
        // One GUID names both the temporary HTML and PDF files and is the Key in the download URL
        // of the single-file path.
        var filename = Guid.NewGuid();
        // This folder is also the one path given to --allow, the only local directory wkhtmltopdf
        // may read while --disable-local-file-access is set.
        var Temppath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanlaToWebdotNet");
        if (!Directory.Exists(Temppath))
        {
            Directory.CreateDirectory(Temppath);
        }
        var newPdfPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanlaToWebdotNet", filename.ToString() + ".pdf");
        var htmlTxtPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LanlaToWebdotNet", filename.ToString() + ".html");
        // Root-relative assets are fetched back from this same server through localhost on the
        // connection's local port, using the request's scheme.
        var Host = "localhost:" + Request.HttpContext.Connection.LocalPort;
        var Scheme = Request.Scheme;

        // The template adds a UTF-8 meta tag, the web font stylesheet, an empty link with id
        // pdfLinkHtml that is filled in later, and print CSS that repeats table headers on every
        // page and keeps rows from splitting across pages.
        var htmlText = "<html> <head> <META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"> <link href=\"https://fonts.googleapis.com/css2?family=Noto+Sans+Bengali:wght@100..900&display=swap\" rel=\"stylesheet\"> <link id=\"pdfLinkHtml\" href=\"\" rel=\"stylesheet\"> <style>/* * { font-family: 'Noto Sans Bengali', Arial, sans-serif !important; } */ table:first-of-type { width: 100%; border-collapse: collapse; border-spacing: 0;} .table-striped > tbody > tr:nth-child(odd) > td, .table-striped > tbody > tr:nth-child(odd) > th { background-color: #e9e9e9; } th { text-align: left; } thead { display: table-header-group; } tfoot { display: table-row-group; } tr { page-break-inside: avoid; } </style> </head> <body>" + Html + "</body> </html>";
        if (Requestdata.ContainsKey("BatchPdf"))
        {
            var BatchPdf = Requestdata["BatchPdf"];
            if (BatchPdf.ToString() == "true")
            {
                // The backreference collapses runs of one repeated whitespace token, e.g. three
                // spaces become one and "\r\n\r\n" becomes "\r\n", while a space followed by a tab
                // stays. The next line strips script blocks.
                htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, @"( |\t|\r?\n)\1+", "$1");
                htmlText = System.Text.RegularExpressions.Regex.Replace(htmlText, @"<script[^>]*>[\s\S]*?</script>", string.Empty);
            }
        }
        var htmlDoc = new HtmlDocument();
        htmlDoc.LoadHtml(htmlText);
        // SelectNodes returns null when nothing matches, so SelectSingleNode is checked first; the
        // same guard precedes every loop below.
        if (htmlDoc.DocumentNode.SelectSingleNode("//*[@style]") != null)
            foreach (var node in htmlDoc.DocumentNode.SelectNodes("//*[@style]"))
            {
                // The solid style is prepended, so a declaration already in the attribute that
                // sets the same property comes later and wins. Inline start and end borders get
                // physical left and right 1px borders appended.
                if (node.GetAttributeValue("style", "").Contains("border-bottom"))
                    node.SetAttributeValue("style", "border-bottom: solid;" + node.GetAttributeValue("style", ""));
                if (node.GetAttributeValue("style", "").Contains("border-top"))
                    node.SetAttributeValue("style", "border-top: solid;" + node.GetAttributeValue("style", ""));
                if (node.GetAttributeValue("style", "").Contains("border-inline-start"))
                    node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "; border-left: solid; border-left-width: 1px;");
                if (node.GetAttributeValue("style", "").Contains("border-inline-end"))
                    node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "; border-right: solid; border-right-width: 1px;");
            }
        // Every href except on link elements is blanked, and the whole style attribute, on link
        // elements too, is replaced by black text with no underline.
        if (htmlDoc.DocumentNode.SelectSingleNode("//*[@href]") != null)
            foreach (var node in htmlDoc.DocumentNode.SelectNodes("//*[@href]"))
            {
                if (node.Name != "link")
                    node.SetAttributeValue("href", "");
                node.SetAttributeValue("style", "text-decoration: none;color: #000000;");
            }
        // Runs only when the flag is exactly "true". Only cells carrying data-tsv are recoloured:
        // text starting with "(" turns red, anything else black. delimiter is null when there is
        // no prior style, so no leading "; " appears. Example: style "width:10px" with text
        // "(120.00)" becomes "width:10px; color: #ff0000;border-color: #000000".
        if (negativeAmountRed == "true")
        {
            if (htmlDoc.DocumentNode.SelectSingleNode("//td") != null)
                foreach (var node in htmlDoc.DocumentNode.SelectNodes("//td"))
                {
                    if (node.Attributes["data-tsv"] != null)
                    {
                        var oldStyle = node.GetAttributeValue("style", null);
                        var delimiter = oldStyle == null ? null : "; ";
                        if (node.InnerText.StartsWith("("))
                            node.SetAttributeValue("style", oldStyle + delimiter + "color: #ff0000;border-color: #000000");
                        else
                            node.SetAttributeValue("style", oldStyle + delimiter + "color: #000000");
                    }
                }
            // Resets the anchor styles once more and picks red or black by the same "(" test,
            // overriding the black-only style set earlier.
            if (htmlDoc.DocumentNode.SelectSingleNode("//*[@href]") != null)
                foreach (var node in htmlDoc.DocumentNode.SelectNodes("//*[@href]"))
                {
                    if (node.Name != "link")
                        node.SetAttributeValue("href", "");
                    node.SetAttributeValue("style", "text-decoration: none;");
                    if (node.InnerText.StartsWith("("))
                        node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "color: #ff0000;");
                    else
                        node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "color: #000000;");
                }
        }
        //Renew Logo
        var logoDataUrl = ApplicationData.GetImageDataUrl(FileID, ApplicationData.Get(FileID).Single<Model.BusinessDetails>().Key);
        var mushakLogoUrl = Scheme + "://" + Host + new MushakLogo().ToUrl();
        var mushakLogoData = "data:image/jpeg;base64,";
        // The image is downloaded synchronously from this server and labelled image/jpeg. A failed
        // download throws a WebException, which leaves Post before any file is written.
        using (var client = new WebClient())
        {
            var image_bytes = client.DownloadData(new Uri(mushakLogoUrl));
            mushakLogoData += Convert.ToBase64String(image_bytes);
        }
        // Source rules: a logo view path gets the logo data URL. A path ending in /mushak-logo
        // gets the embedded image, and it is resized to 118 by 110 only if it already had both
        // width and height. Any other root-relative path becomes an absolute localhost URL.
        if (htmlDoc.DocumentNode.SelectSingleNode("//*[@src]") != null)
            foreach (var node in htmlDoc.DocumentNode.SelectNodes("//*[@src]"))
            {
                if (node.GetAttributeValue("src", "").StartsWith("/business-logo-view"))
                {
                    node.SetAttributeValue("src", logoDataUrl);
                }
                if (node.GetAttributeValue("src", "").EndsWith("/mushak-logo"))
                {
                    node.SetAttributeValue("src", mushakLogoData);
                    if (node.Attributes["width"] != null && node.Attributes["height"] != null)
                    {
                        node.SetAttributeValue("width", "118");
                        node.SetAttributeValue("height", "110");
                    }
                }
                else if (node.GetAttributeValue("src", "").StartsWith("/"))
                    node.SetAttributeValue("src", Scheme + "://" + Host + node.GetAttributeValue("src", ""));
            }
        // Points the placeholder pdfLinkHtml stylesheet at the server's font.css through an
        // absolute URL.
        if (htmlDoc.DocumentNode.SelectSingleNode("//*[@href]") != null)
            foreach (var node in htmlDoc.DocumentNode.SelectNodes("//*[@href]"))
            {
                if (node.Name == "link" && node.GetAttributeValue("id", "") == "pdfLinkHtml")
                    node.SetAttributeValue("href", Scheme + "://" + Host + "/resources/fontawesome6/css/font.css");
            }
        // This file is the converter input on the single path. In batch mode it is only deleted.
        htmlDoc.Save(htmlTxtPath);
        var wkhtmltopdfFileName = "wkhtmltopdf.exe";
        if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            wkhtmltopdfFileName = "wkhtmltopdf";
        var ConvertingInBatches = "false";
        if (Requestdata.ContainsKey("BatchPdf"))
        {
            var BatchPdf = Requestdata["BatchPdf"];
            ConvertingInBatches = BatchPdf.ToString();
        }
        // Batch mode needs BatchPdf "true" and at least one div with id contentPdf; otherwise the
        // single conversion runs even when BatchPdf is "true".
        if (ConvertingInBatches == "true" && htmlDoc.DocumentNode.SelectSingleNode("//div[@id='contentPdf']") != null)
        {
            // All pieces of one request share a new folder directly under the system temp path,
            // separate from LanlaToWebdotNet.
            var randomStrNew = Guid.NewGuid().ToString();
            var tmpPdf = "";
            var tmpPdfFolder = "";
            var batchPdfPath = "";
            var counter = 1;
            foreach (var node in htmlDoc.DocumentNode.SelectNodes("//div[@id='contentPdf']"))
            {
                var guid = Guid.NewGuid().ToString();
                var randomStrHtml = Guid.NewGuid().ToString();
                var tmpFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), randomStrNew);
                tmpPdfFolder = tmpFolder;
                if (!Directory.Exists(tmpFolder))
                {
                    Directory.CreateDirectory(tmpFolder);
                }
                tmpPdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), randomStrNew, randomStrHtml + ".pdf");
                // Each div becomes guid_counter.html, holding only its already rewritten inner
                // HTML in the same template; the number after the underscore records document
                // order.
                var tmpHtml = System.IO.Path.Combine(System.IO.Path.GetTempPath(), randomStrNew, guid + "_" + counter + ".html");
                var tmpHtmlText = "<html> <head> <META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\"> <link href=\"https://fonts.googleapis.com/css2?family=Noto+Sans+Bengali:wght@100..900&display=swap\" rel=\"stylesheet\"> <link id=\"pdfLinkHtml\" href=\"\" rel=\"stylesheet\"> <style>/* * { font-family: 'Noto Sans Bengali', Arial, sans-serif !important; } */ table:first-of-type { width: 100%; border-collapse: collapse; border-spacing: 0;} .table-striped > tbody > tr:nth-child(odd) > td, .table-striped > tbody > tr:nth-child(odd) > th { background-color: #e9e9e9; } th { text-align: left; } thead { display: table-header-group; } tfoot { display: table-row-group; } tr { page-break-inside: avoid; } </style> </head> <body>" + node.InnerHtml + "</body> </html>";
                var pageTmpHtmlDoc = new HtmlDocument();
                pageTmpHtmlDoc.LoadHtml(tmpHtmlText);
                pageTmpHtmlDoc.Save(tmpHtml);
                counter++;
            }
            var tmpFolderDir = new System.IO.DirectoryInfo(tmpPdfFolder);
            var tmpHtmlFileInfo = tmpFolderDir.GetFiles().Where(f => f.Extension == ".html").OrderBy(p => p.FullName);
            var tmpHtmlFileInfoStr = tmpHtmlFileInfo.Select(f => f.FullName).ToList();
            // Sorts by the integer between the first '_' and the first '.', so "..._10.html"
            // follows "..._9.html", which plain string order would reverse. GUID strings contain
            // neither character, so the indexes land on the counter.
            var tmpHtmlFilesOrdered = tmpHtmlFileInfoStr.OrderBy(x => { var n = System.IO.Path.GetFileName(x); return int.Parse(n.Substring(n.IndexOf('_') + 1, n.IndexOf('.') - n.IndexOf('_') - 1)); }).ToList();
            // Groups of 150 files per wkhtmltopdf run, e.g. 320 pages give runs of 150, 150 and
            // 20, producing guid_1.pdf to guid_3.pdf.
            var tmpHtmlFilesBatches = GetBatches(tmpHtmlFilesOrdered, 150);
            var filenamecounter = 1;
            foreach (var tmpHtmlFilesInBatches in tmpHtmlFilesBatches)
            {
                var inputTmpHtmlFilesInBatches = string.Join(" ", tmpHtmlFilesInBatches.Select(f => "\"" + f + "\""));
                var tmpInnerPdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), randomStrNew, Guid.NewGuid().ToString() + "_" + filenamecounter + ".pdf");
                tmpPdf = tmpInnerPdf;
                // All files of the batch are passed quoted and space-separated, the shared folder
                // is allowed for reading, and each run is awaited before the next starts.
                var tmpProcessStartInfo = new ProcessStartInfo
                {
                    FileName = wkhtmltopdfFileName,
                    Arguments = "--print-media-type --disable-local-file-access --allow \"" + tmpPdfFolder + "\" --orientation " + PaperOrientation + " --page-size " + PaperSize + " --page-width 100 --dpi 400 --encoding UTF-8 --custom-header Accept-Encoding gzip " + inputTmpHtmlFilesInBatches + " \"" + tmpInnerPdf + "\"",
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true,
                    WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory,

                };
                using (var tmpProcess1 = Process.Start(tmpProcessStartInfo))
                {
                    tmpProcess1?.WaitForExit();
                }
                filenamecounter++;
            }
            // At this point the .pdf files in the folder are the batch outputs; ordering by the
            // number after the underscore restores batch order.
            var tmpPdfFiles = tmpFolderDir.GetFiles().Where(f => f.Extension == ".pdf").OrderBy(x => int.Parse(x.Name.Substring(x.Name.IndexOf('_') + 1, x.Name.IndexOf('.') - x.Name.IndexOf('_') - 1))).ToArray();
            MergePdfFiles(tmpPdfFiles, tmpPdf);
            if (System.IO.File.Exists(htmlTxtPath))
                System.IO.File.Delete(htmlTxtPath);
            // Besides the key and name, the URL carries the merged PDF's path and the temporary
            // folder.
            Write(new DownloadPdf() { Key = filename, Name = Name, BatchPdfPath = tmpPdf, BatchPdfTmpPath = tmpPdfFolder }.ToUrl());
        }
        else
        {
            // Single run: the saved HTML file in, newPdfPath out.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = wkhtmltopdfFileName,
                Arguments = "--print-media-type --disable-local-file-access --allow \"" + Temppath + "\" --orientation " + PaperOrientation + " --page-size " + PaperSize + " --page-width 100 --dpi 400 --encoding UTF-8 --custom-header Accept-Encoding gzip \"" + htmlTxtPath + "\" \"" + newPdfPath + "\"",
                UseShellExecute = false,
                RedirectStandardOutput = false,
                CreateNoWindow = true,
                WorkingDirectory = System.AppDomain.CurrentDomain.BaseDirectory,

            };
            using (var process = Process.Start(processStartInfo))
            {
                process?.WaitForExit();
            }
            // The HTML is removed once the converter exits; the PDF remains under the GUID key.
            if (System.IO.File.Exists(htmlTxtPath))
                System.IO.File.Delete(htmlTxtPath);
            Write(new DownloadPdf() { Key = filename, Name = Name }.ToUrl());
        }
    }
    /// <summary>
    /// Each input is opened in Import mode, which lets its pages be added to another document, and
    /// pages are appended in array order before a single save to outputPdfPath.
    /// </summary>
    private static void MergePdfFiles(FileInfo[] pdfFiles, string outputPdfPath)
    {
        // Merge PDF pages into the new document
        using (var outputDocument = new PdfSharp.Pdf.PdfDocument())
        {
            foreach (var pdfFile in pdfFiles)
            {
                using (var inputDocument = PdfReader.Open(pdfFile.FullName, PdfDocumentOpenMode.Import))
                {
                    for (int pageIndex = 0; pageIndex < inputDocument.PageCount; pageIndex++)
                    {
                        outputDocument.AddPage(inputDocument.Pages[pageIndex]);
                    }
                }
            }
            outputDocument.Save(outputPdfPath);
        }
    }
    /// <summary>
    /// Splits the list into consecutive slices of batchSize; the last slice may be shorter, and an
    /// empty list gives no batches.
    /// </summary>
    private static List<List<string>> GetBatches(List<string> list, int batchSize)
    {
        var batches = new List<List<string>>();

        for (int i = 0; i < list.Count; i += batchSize)
        {
            var currentBatch = list.Skip(i).Take(batchSize).ToList();
            batches.Add(currentBatch);
        }

        return batches;
    }
}
