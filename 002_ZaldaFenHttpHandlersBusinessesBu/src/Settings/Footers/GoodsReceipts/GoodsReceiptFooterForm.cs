/*
 * Edit form for goods receipt footers that lists merge tags taken from goods receipt columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.GoodsReceipts;

[ProtoBuf.ProtoContract]
sealed class GoodsReceiptFooterForm : FooterForm<TwoAccountsWebdotNet.Model.GoodsReceiptFooter, TwoAccountsWebdotNet.Model.GoodsReceipt>
{
}
