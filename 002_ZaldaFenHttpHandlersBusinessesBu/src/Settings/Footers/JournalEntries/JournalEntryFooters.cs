/*
 * Lists journal entry footers under the JournalEntries tab attribute. The list is titled with the
 * journal entry string, and its add button reads New Footer.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers.JournalEntries;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[Attributes.IfTab("JournalEntries")]
sealed class JournalEntryFooters : NakedObjectsWithAutomaticRows<TwoAccountsWebdotNet.Model.JournalEntryFooter>
{
    internal override string GetTitle() => TwoAccountsWebdotNet.Globalization.Strings.JournalEntry;

    [NakedObjects.Default]
    public string[] GetName(TwoAccountsWebdotNet.Model.JournalEntryFooter[] rows) => rows.Select(x => x.Name).ToArray();

    protected override void OnGetNewButton()
    {
        Write(TwoAccountsWebdotNet.Globalization.Strings.NewFooter);
    }
}
