/*
 * Receives an uploaded file for the object given by Source. The raw request body is the file, and
 * its name and content type arrive in headers. Post stores the bytes as a blob under a new key and
 * records an Attachment with that same key. It then answers with JSON holding the key and links to
 * view and remove the attachment.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using ProtoBuf;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Attachments;

[ProtoContract]
internal sealed class NewAttachment : BusinessHandler
{
    [ProtoMember(1)]
    public Guid Source;

    public override async Task Post()
    {
        var name = Uri.UnescapeDataString(Request.Headers["X-File-Name"].ToString());
        var type = Request.Headers["X-File-Type"].ToString();

        var blobKey = Guid.NewGuid();

        using var ms = new MemoryStream();
        // The request's stopwatch is paused while the body streams in, so upload time is not
        // counted on it.
        Features.Get<Stopwatch>().Stop();
        await Request.Body.CopyToAsync(ms);
        Features.Get<Stopwatch>().Start();

        ApplicationData.InsertOrReplaceBlob(FileID, blobKey, ms.ToArray());

        var attachment = new TwoAccountsWebdotNet.Model.Attachment
        {
            Key = blobKey,
            Object = Source,
            ContentType = type,
            Name = name,
            Date = DateTime.UtcNow,
            Size = (int)ms.Length
        };

        ApplicationData.Process(FileID, attachment, GetUserName());

        var key = blobKey.ToString();
        var url = new ViewAttachment { FileID = FileID, Key = blobKey }.ToUrl();
        var remove = new RemoveAttachment { FileID = FileID, Key = blobKey }.ToUrl();

        var a = JsonConvert.SerializeObject(new
        {
            key,
            url,
            remove
        });

        await Response.WriteAsync(a);
    }

    private sealed class JsonResponse
    {
        public Guid key;
        public string url;
    }
}
