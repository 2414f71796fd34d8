/*
 * Shows a folder read-only under the Folder title with its description, and opens FolderForm on
 * the same file and key for editing.
 */
using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Folders;

using ProtoBuf;

[ProtoContract]
sealed class FolderView : View<Model.Folder>
{
  protected override Form GetEditHandler() => new FolderForm { FileID = FileID, Key = Key };

  protected override ViewData GetViewData(Model.Folder o) => new()
  {
    title = Strings.Folder,
    description = o.Description,
  };
}
