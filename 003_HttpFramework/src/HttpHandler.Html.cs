/*
 * Writes HTML into the handler's output buffer. Block builders go through Element, which writes
 * the start tag at once and returns an object that writes the end tag when disposed, so pages nest
 * them in using blocks and the end tags come out in the reverse order of opening. Void builders go
 * through Tag, which writes a start tag only, or TextTag, which writes a whole element with
 * encoded text. StartTag drops any attribute whose value is null or false, so an alias chain
 * joined with ?? sets its attribute from the first value given, or leaves it out.
 */
using System.Net;
using HttpFramework.Html;
using static HttpFramework.Html.Element;

namespace HttpFramework
{
    /// <summary>
    /// The HTML builders: a block builder writes its start tag and returns the element, whose disposal ends it;
    /// a void one writes the whole element. The pages spell the same parameter several ways (class, css, CssClass…):
    /// the aliases mean the same. Parameters named _N stand for positional slots the pages only pass as null.
    /// </summary>
    public abstract partial class HttpHandler
    {
        /// <summary>
        /// The end tag is written only by Dispose, so a result used without a using block leaves
        /// the element open in the output.
        /// </summary>
        public Element Element(string name, params (string Name, object Value)[] attributes)
        {
            Write(StartTag(name, attributes));
            return new Element(this, name);
        }

        /// <summary>
        /// Writes no end tag, so it suits only void elements such as input, hr, img and link.
        /// </summary>
        void Tag(string name, params (string Name, object Value)[] attributes) => Write(StartTag(name, attributes));

        /// <summary>The whole element, with its text HTML-encoded.</summary>
        void TextTag(string name, string text, params (string Name, object Value)[] attributes) => Write(StartTag(name, attributes) + WebUtility.HtmlEncode(text) + "</" + name + ">");

        /// <summary>data-* attributes, given as "name=value" or as (name, value).</summary>
        static IEnumerable<(string, object)> Data(IEnumerable<string> pairs) => Data(pairs?.Select(x => x.Split('=', 2)).Select(x => Tuple.Create(x[0], x.ElementAtOrDefault(1))));

        /// <summary>
        /// A null sequence gives no attributes. In the string form, "a=b=c" splits once into name a
        /// and value "b=c", and "flag" with no '=' gets a null value, which StartTag omits.
        /// </summary>
        static IEnumerable<(string, object)> Data(IEnumerable<Tuple<string, string>> pairs) => pairs?.Select(x => ("data-" + x.Item1, (object)x.Item2)) ?? [];

        /// <summary>Positional forms: (id, class, style) and (id, …, class, style, …, data) with class 7th.</summary>
        public Div Div(string id = null, string @class = null, string style = null, object _4 = null, object _5 = null, object _6 = null,
            string cssClass = null, string Style = null, object _9 = null, string[] parameters = null,
            string id2 = null, string classes = null, string class_ = null, string className = null, string css = null, string CssClass = null, string styles = null)
        {
            // Attributes come out in the order id, class, style, then the data-* pairs. If several
            // aliases are given, the first in the chain wins: Div(cssClass: "x", css: "y") writes
            // class="x".
            Write(StartTag("div", [("id", id ?? id2), ("class", @class ?? cssClass ?? classes ?? class_ ?? className ?? css ?? CssClass), ("style", style ?? Style ?? styles), .. Data(parameters)]));
            // Disposing this writes "</div>".
            return new Div(this);
        }

        /// <summary>A lone positional string is a class (Purge, CustomReportView, PaymentsTaxAndAccountUpdate).</summary>
        public Div Div(string @class) => Div(@class: @class, style: null);

        /// <summary>
        /// The first positional slot is css, so Span("x") writes class="x". The title value is
        /// HTML-encoded by StartTag like every other value.
        /// </summary>
        public Element Span(string css = null, string @class = null, object _3 = null, string style = null,
            string id = null, string class_ = null, string Style = null, string title = null, Tuple<string, string>[] parameters = null) =>
            Element("span", [("id", id), ("class", css ?? @class ?? class_), ("style", style ?? Style), ("title", title), .. Data(parameters)]);

        /// <summary>
        /// The href comes from href, or url if href is null. An A with neither writes a bare
        /// &lt;a&gt; with no href.
        /// </summary>
        public Element A(string href = null, object _2 = null, object _3 = null, object _4 = null, string @class = null, object _6 = null, string style = null,
            object _8 = null, object _9 = null, object _10 = null, object _11 = null, string target = null,
            string url = null, string className = null, string class_ = null, string css = null, string CssClass = null, string Style = null, Tuple<string, string>[] parameters = null) =>
            Element("a", [("href", href ?? url), ("class", @class ?? className ?? class_ ?? css ?? CssClass), ("style", style ?? Style), ("target", target), .. Data(parameters)]);

        /// <summary>
        /// A link with the btn btn-default classes. The caller still disposes it to close the a
        /// element.
        /// </summary>
        public Element DefaultLink(string href) => A(href, @class: "btn btn-default");

        public Element H1(string style = null, string @class = null) => Element("h1", ("class", @class), ("style", style));

        public void Hr(string style = null, string @class = null) => Tag("hr", ("class", @class), ("style", style));

        public Element Pre(string style = null) => Element("pre", ("style", style));

        public Element Code() => Element("code");

        public Element Label(string style = null, string Style = null) => Element("label", ("style", style ?? Style));

        public Element Fieldset(string style = null) => Element("fieldset", ("style", style));

        public Element Legend(string style = null) => Element("legend", ("style", style));

        /// <summary>
        /// The first positional slot is an object that is never written, so Ul("x") gives a ul with
        /// no class; the class must be named.
        /// </summary>
        public Element Ul(object _1 = null, string @class = null) => Element("ul", ("class", @class));

        public Element Ol(string style = null) => Element("ol", ("style", style));

        public Element Li(string @class = null, string style = null) => Element("li", ("class", @class), ("style", style));

        /// <summary>An icon: an empty i element.</summary>
        public void I(string @class = null, object _2 = null, string style = null, string Style = null) => TextTag("i", "", ("class", @class), ("style", style ?? Style));

        /// <summary>
        /// Written with Tag, so it has no end tag and needs no using block.
        /// </summary>
        public void Img(string src, string style = null) => Tag("img", ("src", src), ("style", style));

        /// <summary>
        /// Written through TextTag with empty text, so it gets an explicit &lt;/iframe&gt; even
        /// though it has no content.
        /// </summary>
        public void IFrame(string src, object _2 = null, object _3 = null, string @class = null) => TextTag("iframe", "", ("src", src), ("class", @class));

        /// <summary>
        /// The first positional slot is a placeholder, so the class must be named or passed second.
        /// </summary>
        public Element Table(object _1 = null, string @class = null, string style = null, object _4 = null, object _5 = null,
            string className = null, string CssClass = null, string css = null, string Style = null) =>
            Element("table", ("class", @class ?? className ?? CssClass ?? css), ("style", style ?? Style));

        public Element THead(string @class = null) => Element("thead", ("class", @class));

        public Element TBody(string id = null, string @class = null) => Element("tbody", ("id", id), ("class", @class));

        public Element TFoot() => Element("tfoot");

        /// <summary>
        /// The id is written first even though it is the last parameter.
        /// </summary>
        public Element Tr(string @class = null, string style = null, string id = null) => Element("tr", ("id", id), ("class", @class), ("style", style));

        /// <summary>
        /// colspan is an int? boxed as object, so null drops it and Th(colspan: 2) writes
        /// colspan="2"; colspan wins over colSpan.
        /// </summary>
        public Element Th(object _1 = null, string @class = null, object _3 = null, string style = null, object _5 = null, int? colspan = null,
            string css = null, string Style = null, int? colSpan = null) =>
            Element("th", ("class", @class ?? css), ("style", style ?? Style), ("colspan", colspan ?? colSpan));

        /// <summary>Positional: (id, _, class, _, _, _, style, _, colspan, _, tsv); tsv is the cell's text for a copied table (data-tsv).</summary>
        public Element Td(string id = null, object _2 = null, string @class = null, object _4 = null, object _5 = null, object _6 = null, string style = null,
            object _8 = null, int? colspan = null, object _10 = null, string tsv = null,
            string css = null, string CssClass = null, string Style = null, int? colSpan = null, string custom_order = null) =>
            Element("td", ("id", id), ("class", @class ?? css ?? CssClass), ("style", style ?? Style), ("colspan", colspan ?? colSpan), ("data-tsv", tsv), ("custom-order", custom_order));

        /// <summary>A form that posts, to action or else to this page's URL.</summary>
        public Element Form(string action = null, string @class = null, string method = "POST", object _4 = null, object _5 = null, object _6 = null,
            object _7 = null, object _8 = null, object _9 = null, object _10 = null, object _11 = null, string FormStyle = null) =>
            Element("form", ("action", action), ("method", method), ("class", @class ?? FormStyle));

        /// <summary>A form that posts back to this page; unless told not to, it is sent once only.</summary>
        public Element PostForm(bool? disableOnSubmit = null) => Element("form", ("method", "POST"), ("action", Request.Path + Request.QueryString), ("onsubmit", disableOnSubmit ?? true ? "this.onsubmit = () => false" : null));

        /// <summary>
        /// The onchange script is HTML-encoded as an attribute value, which the browser decodes
        /// before it runs the script.
        /// </summary>
        public Element Select(string @class = null, string style = null, string name = null, string css = null, string Name = null, string onchange = null) =>
            Element("select", ("name", name ?? Name), ("class", @class ?? css), ("style", style), ("onchange", onchange));

        public Element OptGroup(object _1 = null, string label = null) => Element("optgroup", ("label", label));

        /// <summary>text, content and title are all the option's text.</summary>
        public void Option(object _1 = null, string value = null, string text = null, bool selected = false, string content = null, string title = null) =>
            TextTag("option", text ?? content ?? title ?? "", ("value", value), ("selected", selected));

        /// <summary>Label writes a label element before the input.</summary>
        public void InputText(string name = null, string placeholder = null, string value = null, string @class = null, string style = null,
            string css = null, string CssClass = null, string Name = null, string Value = null, string text = null, string Label = null, bool enabled = true, string v_if = null, string v_model = null)
        {
            // The label is a sibling written before the input, with no for attribute linking the
            // two.
            if (Label != null) TextTag("label", Label);
            // enabled true gives disabled=false, which is dropped; enabled false gives true, which
            // writes a bare disabled attribute. The value falls back from value to Value to text.
            Tag("input", ("type", "text"), ("name", name ?? Name), ("value", value ?? Value ?? text), ("placeholder", placeholder), ("class", @class ?? css ?? CssClass),
                ("style", style), ("disabled", !enabled), ("v-if", v_if), ("v-model", v_model));
        }

        /// <summary>Positional: (name, value) or (_, _, name, value).</summary>
        public void InputHidden(string name = null, string value = null, string Name = null, string Value = null, object _5 = null) =>
            Tag("input", ("type", "hidden"), ("name", name ?? Name), ("value", value ?? Value));

        /// <summary>
        /// No value attribute is ever written, so the field always starts empty.
        /// </summary>
        public void InputPassword(string name = null, string placeholder = null, string @class = null, string style = null) =>
            Tag("input", ("type", "password"), ("name", name), ("placeholder", placeholder), ("class", @class), ("style", style));

        public void InputCheckbox(string id = null, string CssClass = null, string Name = null, string Value = null, string Label = null)
        {
            // As with InputText, the label is written before the input as a separate element.
            if (Label != null) TextTag("label", Label);
            // No checked attribute is written, so the box always starts unticked.
            Tag("input", ("type", "checkbox"), ("id", id), ("name", Name), ("value", Value), ("class", CssClass));
        }

        /// <summary>
        /// The browser posts the value as yyyy-mm-dd.
        /// </summary>
        public void InputDate(string name = null, string @class = null, string style = null) => Tag("input", ("type", "date"), ("name", name), ("class", @class), ("style", style));

        /// <summary>Label is the button's text, as value is.</summary>
        public void InputSubmit(object _1 = null, string @class = null, string style = null, object _4 = null, object _5 = null, string value = null, object _7 = null, string onclick = null, object _9 = null,
            string css = null, string className = null, string CssClass = null, string Style = null, string Label = null) =>
            Tag("input", ("type", "submit"), ("class", @class ?? css ?? className ?? CssClass), ("style", style ?? Style), ("value", value ?? Label), ("onclick", onclick));

        /// <summary>
        /// Each (name, value) tuple becomes a data-name attribute after type and id.
        /// </summary>
        public void InputFile(string id = null, object _2 = null, object _3 = null, object _4 = null, object _5 = null, object _6 = null, object _7 = null, object _8 = null,
            params Tuple<string, string>[] data) =>
            Tag("input", [("type", "file"), ("id", id), .. Data(data)]);

        /// <summary>
        /// The value is encoded as the element's text, and a null value gives an empty textarea.
        /// The id comes before name in the output.
        /// </summary>
        public void Textarea(string name = null, string id = null, string style = null, string value = null) => TextTag("textarea", value ?? "", ("id", id), ("name", name), ("style", style));

        /// <summary>
        /// Positional: (_, _, class, _, style, _, _, _, url, value, data…); the slots the pages leave null also take the
        /// named-only id, type, name, CssClass and onclick. url and data (as "name=value") become data-* attributes.
        /// </summary>
        public Element Button(string id = null, string type = "submit", string @class = null, string name = null, string style = null, string CssClass = null,
            string onclick = null, object _8 = null, string url = null, string value = null, params string[] data) =>
            Element("button", [("id", id), ("type", type), ("class", @class ?? CssClass), ("name", name), ("value", value), ("style", style), ("onclick", onclick), ("data-url", url), .. Data(data)]);

        /// <summary>
        /// These presets keep Button's default type "submit", so inside a form they post it unless
        /// given another type.
        /// </summary>
        public Element SuccessButton() => Button(@class: "btn btn-success");

        public Element DangerButton() => Button(@class: "btn btn-danger");

        public Element PrimaryButton() => Button(@class: "btn btn-primary");

        public Element DefaultButton3() => Button(@class: "btn btn-default");

        /// <summary>A script element; the bool parameters are accepted under the names callers give them.</summary>
        public Element Script(bool encode = true, bool includeA_disabler = true) => Element("script");

        /// <summary>
        /// Leading slashes are trimmed and one is added, so "resources/vue/vue.js" and
        /// "/resources/vue/vue.js" both give src="/resources/vue/vue.js".
        /// </summary>
        public void Script(string src) => TextTag("script", "", ("src", "/" + src.TrimStart('/')));

        /// <summary>
        /// Its content is written raw through Write, so CSS text is not encoded.
        /// </summary>
        public Element Style() => Element("style");

        public void Link(string rel, string type, string href) => Tag("link", ("rel", rel), ("type", type), ("href", href));

        /// <summary>
        /// The document-level builders open html, head and body the same way, and each is closed
        /// when its element is disposed.
        /// </summary>
        public Element Html() => Element("html");

        public Element Head() => Element("head");

        public void Title(string text) => TextTag("title", text);

        /// <summary>
        /// Only a style attribute is written, and body's end tag waits for disposal like the
        /// others.
        /// </summary>
        public Element Body(string style = null) => Element("body", ("style", style));
    }
}
