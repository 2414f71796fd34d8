/*
 * Lists purchase quote footers under the PurchaseQuotes tab attribute. The list is titled with the
 * purchase quote string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseQuotes;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("PurchaseQuotes")]
sealed class PurchaseQuoteFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.PurchaseQuoteFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.PurchaseQuote;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.PurchaseQuoteFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
