/*
 * Read-only page for an inter-account transfer footer that shows its Markdown Content as HTML via
 * the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.InterAccountTransfers;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("InterAccountTransfer", "Footer", "View")]
class InterAccountTransferFooterView : FooterView<TwoAccountsWebdotNet.Model.InterAccountTransferFooter>
{
}
