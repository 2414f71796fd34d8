/*
 * Lists sales quote footers under the SalesQuotes tab attribute. The list is titled with the sales
 * quote string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesQuotes;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("SalesQuotes")]
sealed class SalesQuoteFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.SalesQuoteFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.SalesQuote;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.SalesQuoteFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
