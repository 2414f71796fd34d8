using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.Divisions;

/// <summary>The divisions of the business, which document lines and reports name.</summary>
[ProtoContract]
[Guid("f9e04270-0d1c-487e-8b53-5999953923de")]
[SettingsItemScreenshot("fa-sitemap", nameof(Divisions))]
sealed class Divisions : NamedRecords<Division>
{
}

/// <summary>The form of a division: its name.</summary>
[ProtoContract]
sealed class DivisionForm : NakedVueForm<Division>
{
}
