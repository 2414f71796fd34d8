/*
 * Serves an attachment's content inline. It redirects to the root when the business, the
 * attachment record or every stored copy of its bytes is missing. The bytes come from the blob
 * store when present, otherwise from a file named by the key in 32-digit form under the business's
 * folder.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Model;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
public sealed class ViewAttachment : BusinessHandler
{
    [ProtoMember(1)]
    public Guid Key;

    public override async Task Get()
    {
        if (!ApplicationData.Exists(FileID))
        {
            Response.Redirect("/");
            return;
        }

        var attachment = ApplicationData.Get(FileID)?.SingleOrDefault<TwoAccountsWebdotNet.Model.Attachment>(Key);

        if (attachment is null)
        {
            Response.Redirect("/");
            return;
        }

        var blob = ApplicationData.GetBlob(FileID, Key);

        var path = Path.Combine(Path.Combine(ApplicationData.BaseDirectory, FileID), attachment.Key.ToString("N"));

        if (!File.Exists(path) && blob is null)
        {
            Response.Redirect("/");
            return;
        }

        Response.ContentType = attachment.ContentType;

        // The filename* form carries the name percent-encoded as UTF-8. The nosniff header and the
        // sandbox policy keep the browser to the declared content type and sandbox the shown
        // content.
        Response.Headers["Content-Disposition"] = "inline; filename*=UTF-8''" + Uri.EscapeDataString(attachment.Name);
        Response.Headers["X-Content-Type-Options"] = "nosniff";
        Response.Headers["Content-Security-Policy"] = "sandbox";

        if (blob is not null)
        {
            await Response.Body.WriteAsync(blob, 0, blob.Length);
            return;
        }

        await using var fs = File.OpenRead(path);
        await fs.CopyToAsync(Response.Body);
    }
}
