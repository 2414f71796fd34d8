using System.Text;
using Mjml.Net;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// An e-mail written in MJML, element by element like the HTML builders (each element is closed when
/// its using ends), and turned into the HTML a mail client shows by Mjml.Net (ToHtml).
/// </summary>
internal sealed class Mjml
{
    readonly StringBuilder mjml = new("<mjml>");

    public void Write(string text) => mjml.Append(text);

    /// <summary>An element; attributes are CSS-like "name:value; name:value" pairs.</summary>
    IDisposable Element(string name, string attributes = null)
    {
        mjml.Append('<').Append(name);
        foreach (var pair in (attributes ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
            if (pair.Split(':', 2) is [var attribute, var value])
                mjml.Append(' ').Append(attribute.Trim()).Append("=\"").Append(System.Net.WebUtility.HtmlEncode(value.Trim())).Append('"');
        mjml.Append('>');
        return new End(() => mjml.Append("</").Append(name).Append('>'));
    }

    sealed class End(System.Action end) : IDisposable
    {
        public void Dispose() => end();
    }

    public IDisposable Head() => Element("mj-head");

    public IDisposable Title() => Element("mj-title");

    public IDisposable Style() => Element("mj-style");

    public IDisposable Body(string width) => Element("mj-body", "width:" + width);

    public IDisposable Section(string attributes) => Element("mj-section", attributes);

    public IDisposable Column() => Element("mj-column");

    public IDisposable Text() => Element("mj-text");

    public void Divider() => Element("mj-divider").Dispose();

    /// <summary>The e-mail's HTML. The HTML written into the MJML, which must be XML, is made XML first (void elements such as input closed).</summary>
    public string ToHtml()
    {
        var document = new HtmlAgilityPack.HtmlDocument { OptionWriteEmptyNodes = true, OptionOutputOriginalCase = true };
        document.LoadHtml(mjml + "</mjml>");
        return new MjmlRenderer().Render(document.DocumentNode.OuterHtml, new MjmlOptions { Lax = true }).Html;
    }
}
