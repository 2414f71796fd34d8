using ProtoBuf;
using TwoAccountsWebdotNet.Model;
using ZaldaFen.Attributes;

namespace ZaldaFen.HttpHandlers.Businesses.Business.Settings.ReportingCategories.TaxCodeReversedReportingCategories;

/// <summary>The reporting categories that sum the lines of their tax codes, tax excluded, with the opposite sign.</summary>
[ProtoContract]
[NamespaceEntry]
[Guid("62c55c2a-e0ca-40c7-abfe-192f13fb02d6")]
sealed class TaxCodeReversedReportingCategories : NamedRecords<TaxCodeReversedReportingCategory>
{
}

[ProtoContract]
sealed class TaxCodeReversedReportingCategoryForm : NakedVueForm<TaxCodeReversedReportingCategory>
{
}
