/*
 * Lists inter-account transfer footers under the InterAccountTransfers tab attribute. The list is
 * titled with the inter-account transfer string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.InterAccountTransfers;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("InterAccountTransfers")]
sealed class InterAccountTransferFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.InterAccountTransferFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.InterAccountTransfer;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.InterAccountTransferFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
