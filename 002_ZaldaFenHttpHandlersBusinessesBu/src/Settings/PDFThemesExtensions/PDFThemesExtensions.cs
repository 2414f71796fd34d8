/*
 * The settings item of the printed documents that PDFsettingsForm's [SettingsItemScreenshot] names: a link to each page
 * below it (PDF settings, themes, extensions), as Footers is for the footers.
 */
namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.PDFThemesExtensions;

[ProtoBuf.ProtoContract]
[TwoAccountsWebdotNet.Attributes.Title("PDFThemesExtensions")]
sealed class PDFThemesExtensions : NakedNamespaces
{
}
