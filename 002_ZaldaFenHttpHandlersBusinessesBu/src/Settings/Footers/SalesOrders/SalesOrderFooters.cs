/*
 * Lists sales order footers under the SalesOrders tab attribute. The list is titled with the sales
 * order string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.SalesOrders;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("SalesOrders")]
sealed class SalesOrderFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.SalesOrderFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.SalesOrder;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.SalesOrderFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
