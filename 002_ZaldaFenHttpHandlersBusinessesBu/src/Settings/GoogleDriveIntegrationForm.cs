using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings;

/// <summary>The business's Google Drive settings (where GDriveBackup uploads): the one record every business holds.</summary>
[ProtoBuf.ProtoContract]
[SettingsItemScreenshot("fa-cloud-upload", nameof(GoogleDriveIntegration))]
internal sealed class GoogleDriveIntegrationForm : NakedVueForm<GoogleDriveIntegration>
{
    public GoogleDriveIntegrationForm() => Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(GoogleDriveIntegration));
}
