/*
 * Handles a form post that sends an email from a business file's configured SMTP account and then
 * archives the sent message in that file's SQLite database. The form can ask for the HTML to be
 * turned into a PDF, which is done by saving a styled copy of the HTML to a temp file and running
 * wkhtmltopdf on it. Otherwise the Markdown body and an HTML table are combined into an MJML
 * layout and rendered to HTML. Each validation, connection, login or send failure stops the
 * request with a 500 status and a plain-text message. The archive rows are written only after the
 * message has been sent, all under one GUID that also names the temp files.
 */
#nullable enable

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using Markdig;

using MailKit.Net.Smtp;

using MimeKit;

using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Primitives;

using SQLite;

using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;
using TwoAccountsWebdotNet.Model.Obsolete.Obsolete69;

using HtmlAgilityPack;

using ProtoBuf;

using System.Diagnostics;


namespace ZaldaFen.HttpHandlers.Businesses.Business
{
  [ProtoContract]
  internal sealed class SendEmail : BusinessHandler
  {
    /// <summary>
    /// Holds the raw form fields after parsing. A missing text field stays null, and later steps
    /// treat null as an empty string.
    /// </summary>
    public sealed class FormData
    {
      public string? To;
      public string? Subject;
      public string? Body;
      public string? Html;
      public string? Footer;
      /// <summary>
      /// Comes from a comma-separated form value in which any entry that is not a valid GUID is
      /// dropped, so "x,,&lt;guid&gt;" gives a one-element array and an empty field gives an empty
      /// array.
      /// </summary>
      public Guid[]? Attachments;
      public string? Business;
      /// <summary>
      /// Set to Guid.Empty when the form value is missing or cannot be parsed.
      /// </summary>
      public Guid Source;

      /// <summary>
      /// True only when the form value is exactly "true"; any other text, including "True", selects
      /// the MJML email path instead of the PDF path.
      /// </summary>
      public bool PDFsettings;
    }

    public sealed class JsonResponse
    {
      public string? pdf_base64;
    }


    public override async Task Post()
    {

            var form = await Request.ReadFormAsync();

            SendEmail.FormData data = new()
            {
                To = form["To"],
        Subject = form["Subject"],
        Body = form["Body"],
        Html = form["Html"],
        Footer = form["Footer"],
                PDFsettings = form["PDFsettings"] == "true",
                Attachments = form["Attachments"].ToString().Split(',').Where(x => Guid.TryParse(x, out _)).Select(x => Guid.Parse(x)).ToArray(),
        Business = form["Business"],
        Source = Guid.TryParse(form["Source"], out Guid result) ? result : default
            };

            var markdownPipeline = new MarkdownPipelineBuilder()
        .UseSoftlineBreakAsHardlineBreak() // required to make newlines in markdown work
        .Build();

            string[] to = (data.To ?? string.Empty).Replace(',', ';').Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => x.Trim()).ToArray();
            string subject = data.Subject ?? string.Empty;
            // The Markdown body becomes the HTML body unless it is later replaced by the MJML
            // output or by a mushakPrint document.
            string body = Markdown.ToHtml((data.Body ?? string.Empty), markdownPipeline);
            string html = data.Html ?? string.Empty;
            // Stays null unless the PDF branch runs; a null value means no PDF is attached and
            // none is archived.
            byte[] pdf = null;

            // The SMTP server, port, credentials, sender address, copy and reply-to options all
            // come from this one settings record.
            EmailSettings settings = ApplicationData.Get(FileID).Single<EmailSettings>();

            //Automatic email archiving
            var guid = Guid.NewGuid();

            // A value here means the business has a stored logo; the timestamp is needed to
            // rebuild the logo's view URL.
            long? timestamp = ApplicationData.Get(FileID).GetImage(ApplicationData.Get(FileID).Single<BusinessDetails>().Key);
            if (timestamp.HasValue)
            {
                var logoDataUrl = ApplicationData.GetImageDataUrl(FileID, ApplicationData.Get(FileID).Single<BusinessDetails>().Key);
                if (!string.IsNullOrWhiteSpace(logoDataUrl))
                {
                    var businessLogo = new Settings.BusinessDetails.BusinessLogoView
                    {
                        FileID = FileID,
                        Timestamp = timestamp.Value
                    };
                    // The ampersands are escaped so the string matches the URL as it appears
                    // inside the HTML attribute text; the logo's relative URL is then swapped for
                    // an inline data URL so it still shows outside the app.
                    var url = businessLogo.ToUrl().Replace("&", "&amp;");
                    // Replace relative paths with inline version
                    html = html.Replace(url, logoDataUrl);
                }
            }

            var pdfsettings = ApplicationData.Get(FileID).Single<PDFsettings>();

            if (data.PDFsettings)
            {
                string negativeAmountRed = "false";
                // The form key is spelled "negetiveAmountRed"; only the exact value "true" turns
                // on red colouring of negative amounts.
                if (form.ContainsKey("negetiveAmountRed"))
                {
                    var value = form["negetiveAmountRed"];
                    negativeAmountRed = value.ToString();
                };
                string PaperSize = "A4";
                if (form.ContainsKey("PaperSize"))
                {
                    var value = form["PaperSize"];
                    PaperSize = value.ToString();
                };
                string PaperOrientation = "Portrait";
                if (form.ContainsKey("PaperOrientation"))
                {
                    var value = form["PaperOrientation"];
                    PaperOrientation = value.ToString();
                };

                // The subfolder is created on first use; the file names below are built from the
                // per-request GUID, so two requests never write the same temp files.
                string tempPath = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet");
                if (!Directory.Exists(tempPath))
                {
                    Directory.CreateDirectory(tempPath);
                }

                string tempFilePDF = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", guid.ToString() + ".pdf");
                string tempFileHtml = Path.Combine(Path.GetTempPath(), "TwoAccountsWebdotNet", guid.ToString() + ".html");

                // This server's own address, which the images and styles of the PDF are fetched from
                string hostHeader = "localhost:" + Request.HttpContext.Connection.LocalPort;
                string schemeHeader = Request.Scheme;

                // Wraps the fragment in a full UTF-8 document. The empty link with id pdfLinkHtml
                // is filled in further down. The styles repeat table headers on each printed page
                // and stop rows from being split across pages.
                var pdfHtml = "<html>"
                                          + " <head>"

                                          + " <META http-equiv=\"Content-Type\" content=\"text/html; charset=utf-8\">"

                                          + " <link href=\"https://fonts.googleapis.com/css2?family=Noto+Sans+Bengali:wght@100..900&display=swap\" rel=\"stylesheet\">"
                                          + " <link id=\"pdfLinkHtml\" href=\"\" rel=\"stylesheet\">"
                                          + " <style>"
                                          + "/* * { font-family: 'Noto Sans Bengali', Arial, sans-serif !important; } */"
                                          + " table:first-of-type { width: 100%; border-collapse: collapse; border-spacing: 0;}"
                                          + " .table-striped > tbody > tr:nth-child(odd) > td, .table-striped > tbody > tr:nth-child(odd) > th { background-color: #e9e9e9; }"
                                          + " th { text-align: left; } thead { display: table-header-group; } tfoot { display: table-row-group; } tr { page-break-inside: avoid; }"
                                          + " </style>"

                                          + " </head>"
                                          + " <body>"
                       + html
                       + "</body>"
                       + " </html>";

                var doc = new HtmlDocument();
                doc.LoadHtml(pdfHtml);

                // HtmlAgilityPack's SelectNodes returns null when nothing matches, so each loop is
                // guarded by a SelectSingleNode check.
                if (doc.DocumentNode.SelectSingleNode("//*[@style]") != null)
                {
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//*[@style]"))
                    {
                        // The solid style is prepended, so any border declaration already in the
                        // attribute comes later and still takes precedence for the properties it
                        // sets.
                        if (node.GetAttributeValue("style", "").Contains("border-bottom"))
                        {
                            node.SetAttributeValue("style", "border-bottom: solid;" + node.GetAttributeValue("style", ""));
                        }

                        if (node.GetAttributeValue("style", "").Contains("border-top"))
                        {
                            node.SetAttributeValue("style", "border-top: solid;" + node.GetAttributeValue("style", ""));
                        }

                        if (node.GetAttributeValue("style", "").Contains("border-inline-start"))
                        {
                            // Logical start/end borders are appended as physical left/right 1px
                            // borders so they also show in the PDF renderer; being last, they
                            // override earlier left/right settings.
                            node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "; border-left: solid; border-left-width: 1px;");
                        }

                        if (node.GetAttributeValue("style", "").Contains("border-inline-end"))
                        {
                            node.SetAttributeValue("style", node.GetAttributeValue("style", "")  + "; border-right: solid; border-right-width: 1px;");
                        }
                    }
                }

                if (doc.DocumentNode.SelectSingleNode("//*[@href]") != null)
                {
                    // Every non-link element with an href gets an empty href, so the PDF keeps no
                    // working links. The style attribute is replaced outright, not appended, which
                    // discards any earlier inline style on these nodes, link elements included.
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//*[@href]"))
                    {
                        if (node.Name != "link")
                        {
                            node.SetAttributeValue("href", "");
                        }

                        //default black
                        node.SetAttributeValue("style", "text-decoration: none;color: #000000;");
                    }
                }

                //For Negative Amount Red ---------------------

                if (negativeAmountRed == "true")
                {
                    //mushak
                    if (doc.DocumentNode.SelectSingleNode("//td") != null)
                    {
                        // Only cells carrying a data-tsv attribute are recoloured; text starting
                        // with "(" marks a negative amount. For style "width:10px" a negative cell
                        // ends up as "width:10px; color: #ff0000;border-color: #000000". With no
                        // style attribute, the separator is null and the new style starts with the
                        // colour.
                        foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//td"))
                        {
                            if (node.Attributes["data-tsv"] != null)
                            {
                                string styleAttr = node.GetAttributeValue("style", null);
                                string separator = styleAttr == null ? null : "; ";

                                if (node.InnerText.StartsWith("("))
                                {
                                    node.SetAttributeValue("style", styleAttr + separator + "color: #ff0000;border-color: #000000");
                                }
                                else
                                {
                                    node.SetAttributeValue("style", styleAttr + separator + "color: #000000");
                                }
                            }
                        }
                    }

                    //Purchase 
                    if (doc.DocumentNode.SelectSingleNode("//*[@href]") != null)
                    {
                        // Runs after the earlier href pass and replaces the black style it set:
                        // the style is reset to no decoration, then red or black is appended
                        // depending on a leading "(".
                        foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//*[@href]"))
                        {
                            if (node.Name != "link")
                            {
                                node.SetAttributeValue("href", "");
                            }
                            //default black
                            node.SetAttributeValue("style", "text-decoration: none;");

                            if (node.InnerText.StartsWith("("))
                            {
                                
                                //negative (-): #ff0000 otherwise: #000000 
                                node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "color: #ff0000;");
                            }else{
                                
                                node.SetAttributeValue("style", node.GetAttributeValue("style", "") + "color: #000000;");
                            }
                        }
                    }
                }

                //-----------------For Negative Amount Red END---------------

                if (doc.DocumentNode.SelectSingleNode("//*[@src]") != null)
                {
                    // Sources are handled in order: the business logo becomes its data URL, the
                    // mushak logo is downloaded from this server and inlined as base64 JPEG, and
                    // any other root-relative path gets the local scheme and host. Once replaced,
                    // a data URL no longer starts with "/", so later checks skip that node.
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//*[@src]"))
                    {
                        var logoDataUrl = ApplicationData.GetImageDataUrl(FileID, ApplicationData.Get(FileID).Single<BusinessDetails>().Key);
                        if (node.GetAttributeValue("src", "").StartsWith("/business-logo-view"))
                        {
                            node.SetAttributeValue("src", logoDataUrl);
                        }
                        if (node.GetAttributeValue("src", "").StartsWith("/mushak-logo"))
                        {
                            // The mushak logo is fetched over HTTP from this same server, so the
                            // request waits on a second local request before the PDF can be built.
                            string url = schemeHeader + "://" + hostHeader + new MushakLogo().ToUrl();
                            string contents = "data:image/jpeg;base64,";
                            using (WebClient wc = new WebClient())
                            {
                                byte[] bytes = wc.DownloadData(new Uri(url));
                                contents += Convert.ToBase64String(bytes);
                            }
                            node.SetAttributeValue("src", contents);
                        }
                        else if (node.GetAttributeValue("src", "").StartsWith("/"))
                        {
                            node.SetAttributeValue("src", schemeHeader + "://" + hostHeader + node.GetAttributeValue("src", ""));
                        }
                    }
                }

                if (doc.DocumentNode.SelectSingleNode("//*[@href]") != null)
                {
                    foreach (HtmlNode node in doc.DocumentNode.SelectNodes("//*[@href]"))
                    {
                        //fontawesome css
                        if (node.Name == "link" && node.GetAttributeValue("id", "") == "pdfLinkHtml")
                        {
                            // Points the placeholder stylesheet at the font CSS on the local
                            // server so icon glyphs render in the PDF.
                            node.SetAttributeValue("href", $"{schemeHeader}://{hostHeader}" + "/resources/fontawesome6/css/font.css");
                        }
                    }
                }

                // wkhtmltopdf reads the document from this file, so it has to be saved before the
                // process starts.
                doc.Save(tempFileHtml);

                // The executable name depends on the platform: ".exe" on Windows, no extension
                // elsewhere.
                var wkhtmltopdfFileName = "wkhtmltopdf.exe";
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    wkhtmltopdfFileName = "wkhtmltopdf";
                }

                var startInfo = new ProcessStartInfo()
                {
                    FileName = wkhtmltopdfFileName,
                    UseShellExecute = false,
                    RedirectStandardOutput = false,
                    CreateNoWindow = true,
                    // Set the working directory to the application base so wkhtmltopdf can resolve relative resources
                    WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory
                };
                // Each value goes into ArgumentList as a separate argument, so form-supplied paper
                // size or orientation text is passed as one argument each without manual quoting.
                // The input HTML path and the output PDF path must come last, in that order.
                foreach (string argument in new[] { "--print-media-type", "--disable-local-file-access", "--orientation", PaperOrientation, "--page-size", PaperSize, "--page-width", "100", "--dpi", "400", "--encoding", "UTF-8", "--custom-header", "Accept-Encoding", "gzip", tempFileHtml, tempFilePDF })
                {
                    startInfo.ArgumentList.Add(argument);
                }
                // The PDF file is read only after the process has exited; Process.Start can return
                // null, hence the conditional wait.
                using (Process? proc = System.Diagnostics.Process.Start(startInfo))
                {
                    proc?.WaitForExit();
                }

                // The HTML temp file is removed as soon as conversion ends; the PDF is removed
                // once its bytes are in memory.
                if (System.IO.File.Exists(tempFileHtml))
                {
                    System.IO.File.Delete(tempFileHtml);
                }

                // The whole file is read into memory to become the attachment and the archived
                // copy.
                using (FileStream stream = new FileStream(tempFilePDF, FileMode.Open, FileAccess.Read))
                {
                    BinaryReader reader = new BinaryReader(stream);
                    long numBytes = new FileInfo(tempFilePDF).Length;
                    byte[] buff = null;

                    buff = reader.ReadBytes((int)numBytes);
                    pdf = buff.ToArray();
                };
                System.IO.File.Delete(tempFilePDF);
            }
            else
            {
                 // The nesting of the using blocks gives the nesting of the MJML elements: head
                 // with title and style, then a body of sections, columns and text.
                 var mjml = new Mjml();

                using (mjml.Head())
                {
                    using (mjml.Title())
                    {
                        mjml.Write(subject);
                    }
                    using (mjml.Style())
                    {
                        // Every element gets a solid border of zero width, so a class that only
                        // sets width or colour, such as border-y, is enough to draw a visible
                        // line.
                        mjml.Write("* { border-style: solid; border-width: 0px; }");
                        mjml.Write(".border-black { border-color: #000 }");
                        mjml.Write(".border-b-black { border-bottom-color: #000 }");
                        mjml.Write(".border-y { border-top-width: 1px; border-bottom-width: 1px; }");
                    }
                }

                // The layout width is fixed at 820px.
                using (mjml.Body("820px"))
                {
                    // The Markdown section and its divider appear only when the rendered body is
                    // not blank.
                    if (! string.IsNullOrWhiteSpace(body))
                    {
                        using (mjml.Section("padding:20px"))
                    {
                        using (mjml.Column())
                        {
                            using (mjml.Text())
                            {
                                mjml.Write(body);
                            }
                                    mjml.Divider();
                            }
                        }
                    }

                    using (mjml.Section("padding:20px"))
                    {
                        using (mjml.Column())
                        {
                            // A table fragment is turned into an mj-table by swapping its outer
                            // tags. For example, "<table class=t>…</table>" becomes "<mj-table
                            // class=t>…</mj-table>". The first character is dropped on the
                            // assumption that it is the "<" of the opening table tag. Other HTML
                            // is left out of the email body.
                            if (!html.StartsWith("<div class=\"mushakPrint\" style=\"padding: 30px;width: 0px;\"") && html.EndsWith("</table>"))
                            {
                                var mjmlTable = "<mj-" + html.Substring(1);
                                // remove the ending tag </table>
                                mjmlTable = mjmlTable.Substring(0, mjmlTable.Length - "</table>".Length);
                                mjmlTable += "</mj-table>";
                                mjml.Write(mjmlTable);
                            }
                        }
                    }
                }

                try
                {
                    // A rendering failure ends the request with a 500 and the exception message;
                    // nothing has been sent at this point.
                    body = mjml.ToHtml();
                }
                catch (Exception ex)
                {
                    Response.StatusCode = StatusCodes.Status500InternalServerError;
                    await Response.WriteAsync(ex.Message);
                    return;
                }
            }
            

            string sender;
            // A mushakPrint document is sent as it stands, replacing both the Markdown body and
            // the MJML output. The prefix must match exactly, including its inline style.
            if (html.StartsWith("<div class=\"mushakPrint\" style=\"padding: 30px;width: 0px;\""))
            {
                body = html;

            }

            // The business name is the display name of the sender; when it is blank, the file ID
            // is used instead.
            sender = ApplicationData.Get(FileID).Single<BusinessDetails>().Name;
            if (string.IsNullOrWhiteSpace(sender))
            {
                sender = FileID;
            }

            // A login name that contains "@" is taken as the real sending address, since servers
            // often require From to match the authenticated account.
            string from = settings.EmailAddress;
            if (!string.IsNullOrWhiteSpace(settings.SmtpCredentials) && settings.SmtpCredentials.Contains('@'))
            {
                from = settings.SmtpCredentials;
            }

            MailboxAddress mailFrom;
            try
            {
                // MimeKit throws when it cannot parse the address, and the exception message
                // becomes the response text.
                mailFrom = new MailboxAddress(sender, from);
            }
            catch (Exception ex)
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsync(ex.Message);
                return;
            }

            MimeMessage message = new MimeMessage();

            // The copy goes in Bcc, so the recipients do not see the copy address.
            if (settings.SendCopy == true)
            {
                try
                {
                    message.Bcc.Add(new MailboxAddress(null, settings.SendCopyEmail));
                }
                catch (Exception ex)
                {
                    Response.StatusCode = StatusCodes.Status500InternalServerError;
                    await Response.WriteAsync(ex.Message);
                    return;
                }
            }

            // The first address that cannot be parsed stops the whole send, and the response
            // quotes that address before the error.
            foreach (string recipient in to)
            {
                try
                {
                    message.To.Add(new MailboxAddress(null, recipient));
                }
                catch (Exception ex)
                {
                    Response.StatusCode = StatusCodes.Status500InternalServerError;
                    await Response.WriteAsync($"\"{recipient}\": {ex.Message}");
                    return;
                }
            }

            // Covers an empty or all-blank To field, since blank entries were filtered out above.
            if (!message.To.Any())
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsync("A recipient must be specified.");
                return;
            }

            // Reply-to addresses are used only when the option is on and the list is not blank;
            // the list is split on commas only.
            if (settings.ReceiveRepliesAtADifferentAddressThanYouSendFrom && !string.IsNullOrWhiteSpace(settings.ReplyTo))
            {
                foreach (string x in settings.ReplyTo.Split(','))
                {
                    message.ReplyTo.Add(new MailboxAddress(null, x));
                }
            }

          
            var bodyBuilder = new BodyBuilder();

            message.Subject = subject;
            bodyBuilder.HtmlBody = body;

            // The generated PDF is named after the subject, so "Invoice 12" gives "Invoice
            // 12.pdf".
            if (pdf is not null)
            {
                bodyBuilder.Attachments.Add($"{subject}.pdf", pdf, ContentType.Parse("application/pdf"));
            }

            // Archive rows for attachments are collected here but stored only after the message
            // has been sent.
            List<EmailAttachment> attachments = new();
            if (data.Attachments is not null && data.Attachments.Length != 0)
            {
                foreach (Guid item in data.Attachments)
                {
                    // A GUID with no attachment record or no stored blob is skipped without error.
                    Attachment? attachment = ApplicationData.Get(FileID).SingleOrDefault<Attachment>(item);
                    if (attachment is not null)
                    {
                        byte[]? blob = ApplicationData.GetBlob(FileID, item);
                        if (blob is not null)
                        {
                                bodyBuilder.Attachments.Add(attachment.Name, blob, ContentType.Parse(attachment.ContentType));

                            // Each row gets a fresh key of its own and points both to the blob
                            // GUID and to this email's GUID.
                            attachments.Add(new EmailAttachment
                            {
                                Key = Guid.NewGuid(),
                                Blob = item,
                                Email = guid,
                                Filename = attachment.Name
                            });
                        }
                    }
                }
            }

            message.Body = bodyBuilder.ToMessageBody();

            using SmtpClient smtpClient = new();

            // A certificate with no policy errors is always accepted; a certificate with errors is
            // accepted only when the settings turn verification off.
            bool myCertificateValidationCallback(object sender, X509Certificate? certificate, X509Chain? chain, SslPolicyErrors sslPolicyErrors)
            {
                if (sslPolicyErrors == SslPolicyErrors.None)
                    return true;
                if (settings.DoNotVerifyTLSCertificate)
                    return true;
                return false;
            }

            smtpClient.ServerCertificateValidationCallback = myCertificateValidationCallback;

            message.From.Add(mailFrom);

            try
            {
               // SecureSocketOptions.Auto lets MailKit choose between SSL on connect and STARTTLS,
               // based on the port and what the server offers.
               smtpClient.Connect(settings.SmtpServer, settings.Port, MailKit.Security.SecureSocketOptions.Auto);
            }
            catch (Exception ex)
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsync(ex.Message);
                return;
            }

            // Settings without a user name log in with none (Authenticate throws on a null user name).
            if (!string.IsNullOrWhiteSpace(settings.SmtpCredentials))
            try
            {
                // The brace-less if covers this whole try/catch. A login failure returns the
                // server's message before anything is sent.
                smtpClient.Authenticate(settings.SmtpCredentials, settings.Password);
            }
            catch (Exception ex)
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsync(ex.Message);
                return;
            }

            // 60 seconds is 60000 ms; set after connect and login, it applies to the operations
            // that follow, here Send.
            smtpClient.Timeout = (int)TimeSpan.FromSeconds(60).TotalMilliseconds;

            try
            {
                // Any send failure returns a 500 before anything is archived, so only sent
                // messages are recorded.
                smtpClient.Send(message);
            }
            catch (Exception ex)
            {
                Response.StatusCode = StatusCodes.Status500InternalServerError;
                await Response.WriteAsync(ex.Message);
                return;
            }


            // Email sent successfully.
            using SQLiteConnection connection = ApplicationData.SQLiteConnection(FileID);
            // The Email row and its attachment rows are committed together.
            connection.BeginTransaction();
            // InsertOrReplace is keyed by the shared GUID. The stored PDF setting, not the form
            // flag, decides what is archived: the PDF bytes when it is enabled, the raw HTML
            // otherwise.
            connection.InsertOrReplace(new ApplicationData.Email
            {
                Key = guid,
                User = GetUserName(),
                Sender = sender,
                Recipient = string.Join(";", to),
                Subject = subject,
                Body = body,
                Timestamp = DateTime.UtcNow.Ticks,
                Filename = (pdf is not null) ? $"{subject}.pdf" : null,
                Attachment = pdfsettings.Enabled ? pdf : null,
                Content = !pdfsettings.Enabled ? html : null,
            });
            // These rows reference the Email row above through its GUID.
            foreach (EmailAttachment attachment in attachments)
            {
                connection.InsertOrReplace(attachment);
            }
            connection.Commit();
        }
  }
    }

#nullable disable
