/*
 * Sends a prepared temporary file, found in the temp folder by Key, to the client as a download
 * named Filename, then deletes it so a later request for the same Key finds no file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Extensions.Primitives;
using ProtoBuf;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

[ProtoContract]
sealed class PurgeDownload : HttpHandler
{
    [ProtoMember(1)]
    public Guid Key;
    [ProtoMember(2)]
    public string Filename;

    public override async Task Get()
    {
        string temp = Path.Combine(Path.GetTempPath(), Key + ApplicationData.Extension);
        using (FileStream fs = File.OpenRead(temp))
        {
            Response.ContentType = "application/octet-stream";
            // The filename* form with percent-escaping keeps names with spaces or non-ASCII
            // characters intact in the header.
            Response.Headers["Content-Disposition"] = new StringValues("attachment; filename*=UTF-8''" + Uri.EscapeDataString(Filename));
            Response.ContentLength = fs.Length;
            // Timing is paused while the body streams, so the client's transfer time is left out
            // of the request's stopwatch.
            Features.Get<Stopwatch>().Stop();
            await fs.CopyToAsync(Response.Body);
            Features.Get<Stopwatch>().Start();
        }
        // Runs only after the using block closes the stream; if the copy throws, the file stays on
        // disk.
        File.Delete(temp);
    }
}
