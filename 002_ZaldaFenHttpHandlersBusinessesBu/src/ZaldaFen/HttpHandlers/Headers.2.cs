/*
 * Echoes every request header back as plain text, writing each as a "name: value" line followed by
 * the platform newline, and then completes synchronously.
 */
using ProtoBuf;
using System;
using System.Threading.Tasks;

namespace ZaldaFen.HttpHandlers
{
    [ProtoContract]
    sealed class Headers : HttpHandler
    {
        public override Task Get()
        {
            Response.ContentType = "text/plain";

            foreach (var keyValuePair in Request.Headers)
            {
                Write(keyValuePair.Key);
                Write(": ");
                Write(keyValuePair.Value);
                Write(Environment.NewLine);
            }

            return Task.CompletedTask;
        }
    }
}
