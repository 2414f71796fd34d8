using Microsoft.AspNetCore.Http;

namespace HttpFramework
{
    public static class HttpResponseExtensions
    {
        /// <summary>Redirect as handlers call it, with the target named url.</summary>
        public static void Redirect(this HttpResponse response, string url) => response.Redirect(location: url);
    }
}
