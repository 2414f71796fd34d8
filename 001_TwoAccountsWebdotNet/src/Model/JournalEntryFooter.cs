namespace TwoAccountsWebdotNet.Model;

/// <summary>A footer printed on the journal entries that choose it: Markdown whose merge tags take the document's values.</summary>
[ProtoContract, Guid("d2e5578a-c37d-4449-a51e-8c3ff52ba920")]
public class JournalEntryFooter : NamedObject
{
    [ProtoMember(1)] public string Content;
}
