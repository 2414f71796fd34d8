/*
 * A settings namespace entry titled Footers with an icon; it adds no members of its own.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Footers;

[ProtoBuf.ProtoContract]
[Attributes.NamespaceEntry]
[TwoAccountsWebdotNet.Attributes.Title("Footers")]
[Attributes.SettingsItemScreenshot("fa-file-dashed-line", "Footers")]
sealed class Footers : NakedNamespaces
{
}
