namespace TwoAccountsWebdotNet.Model;

/// <summary>A journal entry made again and again: the one to make next, copied into a new journal entry on its date.</summary>
[ProtoContract, Guid("e21cfa75-0225-439c-a7e0-c680b7a499ce")]
public class RecurringJournalEntry : Object
{
    [ProtoMember(1)] public DateTime? NextIssueDate;
    [ProtoMember(2)] public string Narration;
    [ProtoMember(3)] public JournalEntry.Line[] Lines;
    [ProtoMember(4)] public Guid? Currency;
}
