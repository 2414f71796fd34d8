/*
 * Lists folders in a table whose rows come from the base class; the default column maps each row
 * to its description, keeping row order.
 */
using System;
using System.Linq;


using TwoAccountsWebdotNet;
using TwoAccountsWebdotNet.Attributes;
using TwoAccountsWebdotNet.Globalization;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Folders;

using ProtoBuf;

[ProtoContract]
[Guid("b2086062-f96a-471e-ab72-43b7826e557e")]
[Title(nameof(Strings.Folders))]
sealed class Folders : NakedObjectsWithAutomaticRows<Model.Folder>
{
  [Default, Guid("b82652ec-b7a8-4187-8282-1bce5f8d2101")]
  public string[] GetDescription(Model.Folder[] rows) => rows.Select(x => x.Description).ToArray();
}
