/*
 * Lists the commits that touched one record, or every commit when no record is set, with one row
 * per commit and the newest first. Only users with full access see any rows. The whole change
 * table is read from the business's SQLite file and the commits are picked. Each commit's changes
 * are grouped into one row: its date is the latest timestamp, and its description joins the
 * distinct kinds of record it changed.
 */
using System.Linq;
using ProtoBuf;
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>
/// The changes (commits) of a record, or of the whole business when Object is null, newest first:
/// when, by whom, what; each opens its HistoryView, where it can be undone.
/// </summary>
[ProtoContract]
internal sealed class History : Table
{
    [ProtoMember(1)] public Guid? Object;

    internal override string GetTitle() => Strings.History;

    protected override Column[] GetColumns() =>
    [
        new Column("date") { Name = Strings.Date, Type = typeof(DateTime) },
        new Column("user") { Name = Strings.User },
        new Column("changes") { Name = Strings.Description },
    ];

    protected override IEnumerable<Row> GetRows()
    {
        // Without full access the table is simply empty.
        if (!GetCurrentUserPermissions(FileID).FullAccess)
            return [];
        ApplicationData.Change[] changes;
        using (var db = ApplicationData.SQLiteConnection(FileID))
            changes = db.Table<ApplicationData.Change>().ToArray();
        // For a record, a commit is kept if any of its changes is to that record; every change of
        // a kept commit is then shown, not only the record's own.
        var commits = Object == null ? changes.Select(x => x.Commit).ToHashSet() : changes.Where(x => x.Object == Object).Select(x => x.Commit).ToHashSet();
        // Timestamp is read as UTC ticks and shown in local time; the user shown is the one on the
        // group's first change.
        return changes.Where(x => commits.Contains(x.Commit)).GroupBy(x => x.Commit).OrderByDescending(x => x.Max(y => y.Timestamp)).Select(x => new Row
        {
            View = new HistoryView { FileID = FileID, Key = x.Key },
            Cells =
            [
                new Cell { Value = new DateTime(x.Max(y => y.Timestamp), DateTimeKind.Utc).ToLocalTime() },
                new Cell { Value = x.First().User },
                new Cell { Value = string.Join(", ", x.Select(GetText).Distinct()) },
            ],
        }).ToArray();
    }

    /// <summary>What one change did: "Folder", "Folder (new)" or "Folder (deleted)".</summary>
    static string GetText(ApplicationData.Change change)
    {
        var type = change.ContentTypeAfter != Guid.Empty ? change.ContentTypeAfter : change.ContentTypeBefore;
        var name = Strings.GetPropertyValue(ApplicationData.Deserialize(type, change.ContentTypeAfter != Guid.Empty ? change.ContentAfter : change.ContentBefore).GetType().Name);
        // No type before marks a created record, and no type after marks a deleted one.
        return change.ContentTypeBefore == Guid.Empty ? $"{name} (+)" : change.ContentTypeAfter == Guid.Empty ? $"{name} (−)" : name;
    }
}
