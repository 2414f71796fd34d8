/*
 * Read-only page for a journal entry footer that renders its Markdown via the shared view.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.JournalEntries;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("JournalEntry", "Footer", "View")]
class JournalEntryFooterView : FooterView<TwoAccountsWebdotNet.Model.JournalEntryFooter>
{
}
