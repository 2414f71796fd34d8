using System.Net;

namespace HttpFramework.Html
{
    /// <summary>An open HTML element: disposing it writes its end tag.</summary>
    public class Element(HttpHandler handler, string name) : IDisposable
    {
        public void Dispose() => handler.Write("</" + name + ">");

        /// <summary>The start tag of an element with those of its attributes that have a value.</summary>
        public static string StartTag(string name, params (string Name, object Value)[] attributes)
        {
            var tag = "<" + name;
            foreach (var (attribute, value) in attributes)
            {
                if (value is null or false) continue;
                tag += value is true ? " " + attribute : " " + attribute + "=\"" + WebUtility.HtmlEncode(value.ToString()) + "\"";
            }
            return tag + ">";
        }
    }

    public sealed class Div(HttpHandler handler) : Element(handler, "div");
}
