/*
 * Lists purchase order footers under the PurchaseOrders tab attribute. The list is titled with the
 * purchase order string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.PurchaseOrders;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("PurchaseOrders")]
sealed class PurchaseOrderFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.PurchaseOrderFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.PurchaseOrder;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.PurchaseOrderFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
