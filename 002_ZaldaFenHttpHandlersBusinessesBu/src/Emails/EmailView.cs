/*
 * Renders one stored email, found by Key in the SQLite store for FileID, as a page with inline
 * styles, a From/To/Date header table, the email's HTML body, an optional hidden content panel and
 * a footer of attachment links. When no email matches, it redirects to the Emails list for the
 * same FileID instead. Attachment links come from two places: the email's own Filename, served
 * through EmailAttachmentView, and rows of a separate attachment table, served as Blob downloads.
 */
using System;
using System.Linq;
using SQLite;
using ZaldaFen.Extensions;
using TwoAccountsWebdotNet;
using static TwoAccountsWebdotNet.ApplicationData;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Emails
{
    [ProtoBuf.ProtoContract]
    internal sealed class EmailView : BaseView
    {
        internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.Email;

        /// <summary>
        /// Only placeholder text; the real page is written by InnerGet2.
        /// </summary>
        internal override void GetHtml() => Write("Not implemented");

        protected override void InnerGet2()
        {
            Email email = null;
            // The connection is disposed before any rendering, so everything below works only on
            // the loaded Email object.
            using (var connection = ApplicationData.SQLiteConnection(FileID))
            {
                // Find returns null when no row has this primary key, which the redirect below
                // handles.
                email = connection.Find<Email>(Key);
            }

            if (email is null)
            {
                Response.Redirect(new Emails { FileID = FileID }.ToUrl());
                // Returning right after the redirect keeps any page markup from being written.
                return;
            }

            using (Style())
            {
                Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                Write("p { margin: 0 0 20px }");
            }

            using (Style())
            {
                Write("#content table { width: 100% !important; font-size: 12px }");
                Write("#content td { vertical-align: top !important }");
                Write("#content .border-start { border-left: 1px solid #000 !important }");
                Write("#content .border-end { border-right: 1px solid #000 !important }");
                Write("#content .text-right { text-align: right !important }");
                // This rule zeroes border width on every descendant of #content. The border-start
                // and border-end rules above are marked !important, so they still draw their left
                // and right borders.
                Write("#content * { border: 0px solid #000 }");
            }

            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading")) using (Span(id: "header")) Write("Email");
                using (Div(@class: "panel-body well"))
                {
                    using (Div(@class: "panel", style: "font-size: 12px;padding: 30px;overflow: overlay;"))
                    {
                        using (H1(style: "margin-bottom: 20px; margin-top: 0px")) Write(email.Subject);
                        using (Table(style: "border-spacing: 5px; border-collapse: separate"))
                        {
                            using (Tr())
                            {
                                using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px")) Write($"{TwoAccountsWebdotNet.Globalization.Strings.From}:");
                                using (Td()) Write(email.Sender);
                            }
                            using (Tr())
                            {
                                using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px")) Write($"{TwoAccountsWebdotNet.Globalization.Strings.To}:");
                                using (Td()) Write(email.Recipient);
                            }
                            using (Tr())
                            {
                                using (Td(style: "font-weight: bold; text-align: right; padding-right: 10px")) Write($"{TwoAccountsWebdotNet.Globalization.Strings.Date}:");
                                // Timestamp holds ticks, read as UTC and converted with the host
                                // machine's time zone. For example, 12:00 UTC on a UTC+2 host
                                // shows as 14:00.
                                using (Td()) Write(new System.DateTime(email.Timestamp, System.DateTimeKind.Utc).ToLocalTime().ToLocalShortDisplayString());
                            }
                        }

                        if (!string.IsNullOrWhiteSpace(email.Body))
                        {
                            Hr();
                            var body = email.Body;
                            // Every "<button " opening tag gets an onclick that unhides the
                            // #content panel, which is written below with display: none. Only the
                            // exact lowercase text followed by a space matches, so "<BUTTON" or
                            // "<button>" is left unchanged.
                            body = body.Replace("<button ", "<button onclick=\"document.getElementById('content').style.display = 'block'\" ");
                            Write(body);
                        }
                    }

                    // The panel starts hidden and is shown only by a button in the body rewritten
                    // above.
                    if (!string.IsNullOrWhiteSpace(email.Content)) using (Div(id: "content", @class: "panel", style: "font-size: 12px; padding: 30px; display: none")) Write(email.Content);
                }

                // When Content is non-blank the method stops here, so no attachment styles or
                // footer are written for that email.
                if (!string.IsNullOrWhiteSpace(email.Content)) return;

                using (Style())
                {
                    Write("#attachments div.btn-group { margin-left: 0px; margin-right: 10px; margin-top: 2px; margin-bottom: 2px }");
                    Write("#attachments img { margin-top: -1px; margin-left: 10px }");
                }

                using (Div(@class: "panel-footer print:hidden"))
                {
                    using (Table(style: "border-collapse: separate"))
                    {
                        using (Tr())
                        {
                            using (Td(style: "padding-right: 10px")) I(@class: "fas fa-paperclip", style: "font-size: 16px; opacity: 0.25");
                            using (Td())
                            {
                                using (Div(id: "attachments", @class: "btn-toolbar"))
                                {
                                    using (Div(@class: "btn-group btn-group-xs"))
                                    {
                                        // The email's own attachment is linked by Filename and
                                        // served through EmailAttachmentView, keyed by this same
                                        // email Key.
                                        if (!string.IsNullOrWhiteSpace(email.Filename))
                                        {
                                            var href = new EmailAttachmentView { FileID = FileID, Key = Key }.ToUrl();
                                            using (A(href, @class: "btn btn-default", style: "margin-right: 10px;margin-bottom: 2px;")) Write(email.Filename);
                                        }
                                        using (var connection = ApplicationData.SQLiteConnection(FileID))
                                        {
                                            // If querying or writing attachment rows throws, the
                                            // exception is swallowed. Links already written stay
                                            // on the page and the footer still closes normally.
                                            try
                                            {
                                                // Each row whose Email equals this Key links to its
                                                // Blob, passing the stored filename and content type
                                                // along.
                                                foreach (var x in connection.Table<TwoAccountsWebdotNet.Model.Obsolete.Obsolete69.EmailAttachment>().Where(x => x.Email == Key))
                                                {
                                                    var href = new Blob { FileID = FileID, Key = x.Blob, Filename = x.Filename, ContentType = x.ContentType }.ToUrl();
                                                    using (A(href, @class: "btn btn-default", style: "margin-right: 10px;margin-bottom: 2px;")) Write(x.Filename);
                                                }
                                            }
                                            catch (Exception) { }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
