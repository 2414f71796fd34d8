using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings;

/// <summary>The business's e-mail settings (the SMTP server SendEmail sends through): the one record every business holds.</summary>
[ProtoBuf.ProtoContract]
[SettingsItemScreenshot("fa-envelope", nameof(EmailSettings))]
internal sealed class EmailSettingsForm : NakedVueForm<EmailSettings>
{
    public EmailSettingsForm() => Key = TwoAccountsWebdotNet.Model.Object.GetGuidByType(typeof(EmailSettings));
}
