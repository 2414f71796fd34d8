/*
 * Serves static files from the resources folder beside the program. It maps the request path onto
 * that folder, answers 404 for a missing file, and otherwise sends the file with a content type
 * taken from its extension.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.StaticFiles;
using ProtoBuf;

namespace ZaldaFen.HttpHandlers
{
    /// <summary>Serves /resources/&lt;path&gt; from the resources folder beside the program.</summary>
    [ProtoContract]
    internal sealed class Resources : HttpHandler
    {
        public static readonly string Folder = Path.Combine(AppContext.BaseDirectory, "resources");

        public override async Task Get()
        {
            // For example, /resources/vue/vue.js becomes Folder + "/vue/vue.js".
            var path = Folder + Request.Path.Value["/resources".Length..];
            if (!File.Exists(path))
            {
                Response.StatusCode = StatusCodes.Status404NotFound;
                return;
            }
            // Unknown extensions fall back to a generic binary type.
            Response.ContentType = new FileExtensionContentTypeProvider().TryGetContentType(path, out var type) ? type : "application/octet-stream";
            await Response.SendFileAsync(path);
        }
    }
}
