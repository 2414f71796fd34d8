using System.Text;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Newtonsoft.Json;

namespace HttpFramework
{
    /// <summary>
    /// One object per request, rebuilt from its URL: it runs Get or Post and buffers what it writes
    /// until <see cref="Flush"/>.
    /// </summary>
    public abstract partial class HttpHandler
    {
        [JsonIgnore] public HttpRequest Request;
        [JsonIgnore] public HttpResponse Response;
        [JsonIgnore] public IFeatureCollection Features;

        readonly StringBuilder output = new StringBuilder();

        public virtual Task ProcessRequest() => HttpMethods.IsPost(Request.Method) ? Post() : Get();

        public virtual Task Get() => NotAllowed();

        public virtual Task Post() => NotAllowed();

        Task NotAllowed()
        {
            Response.StatusCode = StatusCodes.Status405MethodNotAllowed;
            return Task.CompletedTask;
        }

        public void Write(string value) => output.Append(value);

        public void Write(object value) => output.Append(value);

        /// <summary>Sends what the handler wrote, as HTML unless the handler chose another type.</summary>
        public async Task Flush()
        {
            if (output.Length == 0) return;
            if (!Response.HasStarted && Response.ContentType == null) Response.ContentType = "text/html; charset=utf-8";
            await Response.WriteAsync(output.ToString());
            output.Clear();
        }

        /// <summary>
        /// /&lt;kebab-case class name&gt;?&lt;readable fields&gt;&amp;Array=&lt;the protobuf fields in URL-safe base64&gt;
        /// </summary>
        public string ToUrl() => "/" + GetPath(GetType()) + "?" + this.GetQueryString() + "&Array=" + Serialization.Serialize(this);

        /// <summary>The first segment of a handler's URL: its class name in kebab case.</summary>
        public static string GetPath(Type type) => Regex.Replace(type.Name.Split('`')[0], "(?<=[a-z0-9])(?=[A-Z])", "-").ToLowerInvariant();
    }
}
