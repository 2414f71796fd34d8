using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.TaxCodeReportingCategories;

/// <summary>The reporting categories that sum the lines of their tax codes, tax excluded.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("b94a7bfb-a557-479d-b571-d4e13fb0f2c4")]
sealed class TaxCodeReportingCategories : NamedRecords<TaxCodeReportingCategory>
{
}

[ProtoContract]
sealed class TaxCodeReportingCategoryForm : NakedVueForm<TaxCodeReportingCategory>
{
}
