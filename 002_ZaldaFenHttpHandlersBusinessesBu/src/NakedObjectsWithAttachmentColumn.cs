/*
 * Adds a centred default column, placed late by priority 9998, that counts each row's attachments:
 * those in the file whose Object is the row's Key.
 */
using System.Linq;
using TwoAccountsWebdotNet;

namespace ZaldaFen.HttpHandlers.Businesses.Business;

/// <summary>A list of records with the number of files attached to each.</summary>
internal abstract class NakedObjectsWithAttachmentColumn<T> : NakedObjectsWithCustomFields<T> where T : TwoAccountsWebdotNet.Model.Object, new()
{
    [NakedObjects.Default, NakedObjects.Center, NakedObjects.Priority(9998), NakedObjects.Guid("b3503c2f-3734-4250-8d8f-1ed57c85c6d7")]
    public int[] GetAttachments(T[] rows)
    {
        var attachments = ApplicationData.Get(FileID).OfType<TwoAccountsWebdotNet.Model.Attachment>().ToLookup(x => x.Object);
        // A key without attachments finds an empty group in the lookup, giving 0.
        return rows.Select(x => attachments[x.Key].Count()).ToArray();
    }
}
