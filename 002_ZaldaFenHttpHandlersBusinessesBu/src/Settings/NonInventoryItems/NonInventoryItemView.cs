/*
 * Read-only view of a non-inventory item that allows attachments and edits through a form bound to
 * the same file and key.
 */
using ProtoBuf;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.NonInventoryItems
{
    [ProtoContract]
    sealed class NonInventoryItemView : NakedView<TwoAccountsWebdotNet.Model.NonInventoryItem>
    {
        protected override Form GetEditHandler() => new NonInventoryItemForm { FileID = FileID, Key = Key };
        protected override bool CanHaveAttachments() => true;
    }
}
