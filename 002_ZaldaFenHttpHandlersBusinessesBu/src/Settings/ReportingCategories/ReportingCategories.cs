using ProtoBuf;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories;

/// <summary>The reporting categories of the business, a page of each kind: the figures of report optimizations that sum the ledger lines they gather.</summary>
[ProtoContract]
[SettingsItemScreenshot("fa-tags", nameof(ReportingCategories))]
sealed class ReportingCategories : NakedNamespaces
{
}

