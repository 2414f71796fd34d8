/*
 * Edit form for journal entry footers that offers merge tags from journal entry columns.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.JournalEntries;

[ProtoBuf.ProtoContract]
sealed class JournalEntryFooterForm : FooterForm<TwoAccountsWebdotNet.Model.JournalEntryFooter, TwoAccountsWebdotNet.Model.JournalEntry>
{
}
