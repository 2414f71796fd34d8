/*
 * Renders a footer's Markdown Content as HTML. It also builds the matching edit form, found by a
 * naming convention.
 */
using Markdig;
using System;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers;

[ProtoBuf.ProtoContract]
abstract class FooterView<T> : NakedView<T> where T : TwoAccountsWebdotNet.Model.Object
{
    protected override Form GetEditHandler()
    {
        // The form type name is this view's namespace plus the model name plus Form; for example,
        // SalesQuoteFooter resolves to SalesQuoteFooterForm. If that type is missing,
        // CreateInstance receives null and throws.
        var form = Activator.CreateInstance(GetType().Assembly.GetType(GetType().Namespace + "." + typeof(T).Name + "Form")) as Form;

        form.Key = Key;

        form.FileID = FileID;

        return form;
    }

    protected override void InnerGet3(T o, string name)
    {
        // T must expose a public instance field named Content, because GetField is used rather
        // than a property.
        var content = (typeof(T).GetField("Content").GetValue(o) as string);
        // A single newline becomes a line break, and raw HTML in the text is not passed through as
        // markup.
        var pipeline = new Markdig.MarkdownPipelineBuilder().UseSoftlineBreakAsHardlineBreak().DisableHtml().Build();
        if (content == null)
        {
            content = string.Empty;
        }
        var result = Markdig.Markdown.ToHtml(content, pipeline);


        using (Div(cssClass:"prose max-w-max text-black prose-hr:hidden", style:"font-size: 12px"))
        {
            Write(result);
        }
    }
}
