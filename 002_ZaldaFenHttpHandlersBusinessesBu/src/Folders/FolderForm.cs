/*
 * Edit form for a folder record, using only base behavior.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Folders;

using ProtoBuf;

[ProtoContract]
sealed class FolderForm : NakedVueForm<Model.Folder>
{
}
