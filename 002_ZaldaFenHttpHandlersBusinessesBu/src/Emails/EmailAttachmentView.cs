/*
 * Streams the attachment bytes stored on an email record back to the browser as an inline PDF, and
 * redirects instead when the data file, the email or its attachment is missing or empty.
 */
using ProtoBuf;
using System;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Emails
{
    [ProtoContract]
    internal sealed class EmailAttachmentView : BusinessHandler
    {
        [ProtoMember(1)]
        public Guid Key;

        public override System.Threading.Tasks.Task Get()
        {
            if (!ApplicationData.Exists(FileID))
            {
                Response.Redirect("/");
                return System.Threading.Tasks.Task.CompletedTask;
            }

            ApplicationData.Email email;
            // The connection is disposed right after the lookup, so the email's bytes are already
            // in memory when the response is written.
            using (var db = ApplicationData.SQLiteConnection(FileID))
            {
                email = db.Find<ApplicationData.Email>(Key);
            }

            if (email == null || email.Attachment == null || email.Attachment.Length == 0)
            {
                Response.Redirect(new EmailView { FileID = FileID, Key = Key }.ToUrl());
                return System.Threading.Tasks.Task.CompletedTask;
            }

            Response.ContentType = "application/pdf";
            // The filename is percent-encoded in the UTF-8 form so that names with spaces or
            // non-ASCII characters stay valid in the header.
            Response.Headers["Content-Disposition"] = "inline; filename*=UTF-8''" + Uri.EscapeDataString(email.Filename);
            return Response.Body.WriteAsync(email.Attachment, 0, email.Attachment.Length);
        }
    }
}
