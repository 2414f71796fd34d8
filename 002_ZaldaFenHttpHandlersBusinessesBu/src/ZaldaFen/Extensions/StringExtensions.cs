using System.Web;

namespace ZaldaFen.Extensions
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text as a JavaScript string literal in double quotes, safe inside a script element or an HTML
        /// attribute (quotes, backslashes, line breaks, &lt;, &gt; and &amp; are escaped); null gives "".
        /// </summary>
        public static string EncodeJsString(this string value) => HttpUtility.JavaScriptStringEncode(value, true);

        /// <summary>The replacement when the text is null, empty or only white space; else the text.</summary>
        public static string IfEmptyReplaceWith(this string value, string replacement) => string.IsNullOrWhiteSpace(value) ? replacement : value;

        /// <summary>The items written one after the other; null items are left out.</summary>
        public static string Concatenate<T>(this T[] items) => string.Concat(items);

        /// <summary>The text of the Strings property of that name, the name in words when there is none.</summary>
        public static string GetPropertyValue(this string name) => TwoAccountsWebdotNet.Globalization.Strings.GetPropertyValue(name);
    }
}
