/*
 * Edit form for inter-account transfer footers that offers merge tags from inter-account transfer
 * columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.InterAccountTransfers;

[ProtoBuf.ProtoContract]
sealed class InterAccountTransferFooterForm : FooterForm<TwoAccountsWebdotNet.Model.InterAccountTransferFooter, TwoAccountsWebdotNet.Model.InterAccountTransfer>
{
}
