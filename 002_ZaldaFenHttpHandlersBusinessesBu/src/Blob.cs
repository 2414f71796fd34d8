/*
 * Writes the stored blob for Key in FileID as the response body, shown inline, using the content
 * type and file name carried in the handler's fields. An unknown FileID redirects to the site
 * root.
 */
using ProtoBuf;
using System;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business
{
    [ProtoContract]
    public sealed class Blob : BusinessHandler
    {
        [ProtoMember(1)]
        public Guid Key;


        [ProtoMember(2)]
        public string Filename;

        [ProtoMember(3)]
        public string ContentType;

        public override async System.Threading.Tasks.Task Get()
        {
            if (!ApplicationData.Exists(FileID))
            {
                Response.Redirect("/");
                return;
            }
            var blob = ApplicationData.GetBlob(FileID, Key);

            Response.ContentType = ContentType;
            Response.Headers["Content-Disposition"] = "inline; filename*=UTF-8''" + System.Uri.EscapeDataString(Filename);
            Response.Headers["X-Content-Type-Options"] = "nosniff";
            Response.Headers["Content-Security-Policy"] = "script-src 'none'";
            // The headers are set even when no blob is found, which gives an empty body.
            if (blob != null)
                await Response.Body.WriteAsync(blob, 0, blob.Length);
        }
    }
}
