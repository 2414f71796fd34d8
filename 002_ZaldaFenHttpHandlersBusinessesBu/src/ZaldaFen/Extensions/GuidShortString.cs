using Microsoft.AspNetCore.WebUtilities;

namespace ZaldaFen.Extensions
{
    /// <summary>A Guid in 22 characters: its 16 bytes in URL-safe base64 without padding (the "session" cookie is two of them).</summary>
    public static class GuidShortString
    {
        public static string ToShortString(this Guid value) => WebEncoders.Base64UrlEncode(value.ToByteArray());

        public static Guid FromShortString(string value) => new(WebEncoders.Base64UrlDecode(value));
    }
}
