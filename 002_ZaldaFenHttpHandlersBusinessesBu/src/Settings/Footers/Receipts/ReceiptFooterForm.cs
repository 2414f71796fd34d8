/*
 * Edit form for receipt footers that lists merge tags taken from receipt columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.Receipts;

[ProtoBuf.ProtoContract]
sealed class ReceiptFooterForm : FooterForm<TwoAccountsWebdotNet.Model.ReceiptFooter, TwoAccountsWebdotNet.Model.Receipt>
{
}
