/*
 * Lists receipt footers under the Receipts tab attribute. The list is titled with the receipt
 * string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Receipts;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("Receipts")]
sealed class ReceiptFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.ReceiptFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.Receipt;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.ReceiptFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
