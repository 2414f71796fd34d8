/*
 * Echoes the incoming request's headers back as plain text, one "Name: value" line per header, in
 * the order the request collection yields them.
 */
using ProtoBuf;
using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers
{
    [ProtoContract]
    internal sealed class Headers : HttpHandler
    {
        public override Task Get()
        {
            Response.ContentType = "text/plain";
            foreach (var header in Request.Headers)
            {
                Write(header.Key);
                Write(": ");
                Write(header.Value);
                Write(System.Environment.NewLine);
            }

            return Task.CompletedTask;
        }
    }
}
