/*
 * Handles a language-change form post. The submitted native language name is mapped to a language
 * code. In the desktop edition the code is saved to a local file and applied; otherwise it is sent
 * as a one-year HTTP-only cookie. The browser is then redirected to the posted location when
 * IsLocalRedirect accepts it, or to "/" otherwise.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using HttpFramework;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers
{
    [ProtoBuf.ProtoContract]
    public sealed class SwitchLanguage : HttpHandler
    {
        public override async Task Post()
        {
            var form = await Request.ReadFormAsync();
            var formData = new FormData
            {
                Language = form["Language"],
                Location = form["Location"]
            };

            // Falls back to "en" when the posted name is missing or matches no NativeName exactly;
            // the comparison is ordinal and case-sensitive.
            var languageCode = "en";
            var languageWithCode = Languages.GetLanguages().FirstOrDefault(x => x.NativeName == formData.Language);
            if (languageWithCode != null)
            {
                languageCode = languageWithCode.Code;
            }

            if (Edition.IsDesktop)
            {
                // The folder sits under the local application data directory, which is requested
                // with the Create option.
                var baseDirectory = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData, System.Environment.SpecialFolderOption.Create), nameof(TwoAccountsWebdotNet));
                if (!Directory.Exists(baseDirectory))
                {
                    Directory.CreateDirectory(baseDirectory);
                }

                await File.WriteAllTextAsync(Path.Combine(baseDirectory, "language"), languageCode);
                Languages.SetLanguage(languageCode);
            }
            else
            {
                Response.Cookies.Append("language", languageCode, new Microsoft.AspNetCore.Http.CookieOptions
                {
                    Expires = System.DateTime.UtcNow.AddYears(1),
                    HttpOnly = true // Makes the cookie inaccessible to JavaScript
                });
            }

            Response.StatusCode = 302;
            Response.Redirect(IsLocalRedirect(formData.Location) ? formData.Location : "/");
        }

        /// <summary>
        /// Accepts "/" and paths such as "/settings". Rejects "//host" and "/\host", which browsers
        /// resolve against another host, and rejects any leading backslash or control character. An
        /// absolute URL passes only if it is http or https and its authority equals the request's
        /// Host value, ignoring case.
        /// </summary>
        private bool IsLocalRedirect(string location)
        {
            if (string.IsNullOrEmpty(location) || location.Any(char.IsControl))
                return false;
            if (location[0] == '/')
                return location.Length == 1 || (location[1] != '/' && location[1] != '\\');
            if (location[0] == '\\')
                return false;
            if (Uri.TryCreate(location, UriKind.Absolute, out var uri))
                return (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    && string.Equals(uri.Authority, Request.Host.Value, StringComparison.OrdinalIgnoreCase);
            // Anything else that parses as a relative URI, such as "settings", is accepted.
            return Uri.TryCreate(location, UriKind.Relative, out _);
        }

        public sealed class FormData
        {
            public string Language;
            public string Location;
        }
    }
}
