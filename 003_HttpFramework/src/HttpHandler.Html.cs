using HttpFramework.Html;

namespace HttpFramework
{
    /// <summary>The HTML builders: each writes its start tag and returns the element, whose disposal ends it.</summary>
    public abstract partial class HttpHandler
    {
        public Element Element(string name, params (string Name, object Value)[] attributes)
        {
            Write(Html.Element.StartTag(name, attributes));
            return new Element(this, name);
        }

        public Div Div(string id = null, string @class = null, string style = null, string classes = null, string class_ = null, string className = null, string css = null, string cssClass = null, string CssClass = null, string Style = null)
        {
            Write(Html.Element.StartTag("div", ("id", id), ("class", @class ?? classes ?? class_ ?? className ?? css ?? cssClass ?? CssClass), ("style", style ?? Style)));
            return new Div(this);
        }

        public Element H1(string style = null, string @class = null) => Element("h1", ("class", @class), ("style", style));

        public void Hr(string style = null, string @class = null) => Write(Html.Element.StartTag("hr", ("class", @class), ("style", style)));

        public Element Table(string @class = null, string style = null) => Element("table", ("class", @class), ("style", style));

        public Element Tr(string @class = null, string style = null) => Element("tr", ("class", @class), ("style", style));

        public Element Td(string @class = null, string style = null) => Element("td", ("class", @class), ("style", style));

        public void InputText(string name = null, string value = null, string placeholder = null, string @class = null) => Write(Html.Element.StartTag("input", ("type", "text"), ("name", name), ("value", value), ("placeholder", placeholder), ("class", @class)));

        public Element A(string href = null, string @class = null, string style = null, string target = null) => Element("a", ("href", href), ("class", @class), ("style", style), ("target", target));

        public Element DefaultLink(string href) => A(href, "btn btn-default");

        /// <summary>A form that posts back to this page's own URL.</summary>
        public Element PostForm(bool? disableOnSubmit = null) => Element("form", ("method", "POST"), ("action", Request.Path + Request.QueryString), ("onsubmit", disableOnSubmit ?? true ? "this.querySelectorAll('button').forEach(x => x.disabled = true)" : null));

        public Element Button(string type = "submit", string @class = null, string name = null, string value = null) => Element("button", ("type", type), ("class", @class), ("name", name), ("value", value));

        public Element SuccessButton() => Button(@class: "btn btn-success");

        public Element DangerButton() => Button(@class: "btn btn-danger");

        /// <summary>A script element; the bool parameters are accepted under the names callers give them.</summary>
        public Element Script(bool encode = true, bool includeA_disabler = true) => Element("script");

        public void Script(string src) => Write(Html.Element.StartTag("script", ("src", "/" + src)) + "</script>");
    }
}
